/*
 * Provider settings saved as JSON: the vault parameters, and schema columns, which the grid save
 * leaves null.
 */
using System.Collections.Generic;

namespace PIIVaultMelletraPlugin.Models
{
    public class VaultConfigurationModel
    {
        public List<SchemaColumnModel> SchemaColumns { get; set; }
        public List<PiiVaultParameterModel> VaultParameters { get; set; }
    }
}
