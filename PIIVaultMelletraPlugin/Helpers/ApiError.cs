/*
 * Error details in an API response, mapped to the JSON fields status and message.
 */
using System.Text.Json.Serialization;

namespace PIIVaultMelletraPlugin.Helpers
{
    public class ApiError
    {
        [JsonPropertyName("status")]
        public string Status { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }
    }
}
