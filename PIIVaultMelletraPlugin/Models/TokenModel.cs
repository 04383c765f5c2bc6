/*
 * Holds a login token; TokenHelper fills it on a successful login and the handler reads it from
 * there.
 */
using System.Text.Json.Serialization;

namespace PIIVaultMelletraPlugin.Models
{
    public class TokenModel
    {
        public string Token { get; set; }
    }
}
