/*
 * JSON shape of the reply to a profile submission: a success flag, an optional error with status
 * and message, and one Datum per returned profile. Success here is a plain stored flag, not
 * derived from Error. Index and PolyId are nullable, so either may be missing from a Datum without
 * failing deserialization.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PIIVaultMelletraPlugin.Models
{
    internal class ProfileResponseModel
    {
        public class ProfileResponse
        {
            [JsonPropertyName("success")]
            public bool Success { get; set; }

            [JsonPropertyName("error")]
            public Error Error { get; set; }

            [JsonPropertyName("data")]
            public Datum[] Data { get; set; }
        }

        public class Error
        {
            [JsonPropertyName("status")]
            public string Status { get; set; }

            [JsonPropertyName("message")]
            public string Message { get; set; }
        }

        public class Datum
        {
            [JsonPropertyName("index")]
            public int? Index { get; set; }

            [JsonPropertyName("sourceSystemKey")]
            public string SourceSystemKey { get; set; }

            [JsonPropertyName("polyId")]
            public Guid? PolyId { get; set; }
        }

    }
}
