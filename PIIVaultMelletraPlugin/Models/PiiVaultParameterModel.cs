/*
 * One named vault setting edited in the provider grid; the handler reads these by position.
 */
namespace PIIVaultMelletraPlugin.Models
{
    public class PiiVaultParameterModel
    {
        public string VaultParameterName { get; set; }
        public string VaultParameterValue { get; set; }
    }
}
