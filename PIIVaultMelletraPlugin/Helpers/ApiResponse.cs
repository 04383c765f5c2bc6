/*
 * Envelope for API results. Success is derived and is true exactly when Error is null, so one of
 * the SetError overloads is how a response is marked failed. The generic subclass adds the payload
 * under data.
 */
using System;
using System.Text.Json.Serialization;

namespace PIIVaultMelletraPlugin.Helpers
{
    public class ApiResponse
    {
        [JsonPropertyName("success")]
        public bool Success => Error == null;

        [JsonPropertyName("error")]
        public ApiError Error { get; set; }

        public void SetError(string status)
        {
            // The status text doubles as the message.
            SetError(status, status);
        }

        public void SetError(Exception exception)
        {
            SetError("Unhandled", exception.Message);
        }

        public void SetError(string status, string message)
        {
            Error = new ApiError
            {
                Status = status,
                Message = message
            };
        }
    }

    public class ApiResponse<T> : ApiResponse
    {
        [JsonPropertyName("data")]
        public T Data { get; set; }
    }
}
