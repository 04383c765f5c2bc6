/*
 * Connection settings for one vault account: the base URL, account id and API key used to log in.
 */
using System;

namespace PIIVaultMelletraPlugin.Helpers
{
    public class PiiVaultEnvironment
    {
        public Guid AccountId { get; set; }
        public string ApiKey { get; set; }
        public string BaseApiUrl { get; set; }
        public bool Default { get; set; }
    }
}
