/*
 * Login request body: the account id and API key sent to the login endpoint.
 */
using System;
using System.Text.Json.Serialization;

namespace PIIVaultMelletraPlugin.Models
{
    public class LoginModel
    {
        public Guid AccountId { get; set; }
        public string ApiKey { get; set; }
    }
}
