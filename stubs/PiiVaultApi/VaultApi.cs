// Stand-in for the PII Vault REST API, which can't be had here: a small working replacement on
// HttpListener, written from the plug-in's own calls (HttpService, TokenHelper,
// PiiVaultDatabaseHandler, DataTransform.GetPolyId) and model shapes. Replies are camelCase JSON
// in the envelope {"success", "error":{"status","message"}, "data"}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace PiiVaultApi
{
    public class VaultApi : IDisposable
    {
        private const string MatchRule = "FirstName+LastName+DateOfBirth";
        private const int MatchConfidence = 90;

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private readonly HttpListener _listener = new HttpListener();
        private readonly Guid _accountId;
        private readonly string _apiKey;
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly List<Profile> _profiles = new List<Profile>();
        private readonly Dictionary<string, Guid> _matchIds = new Dictionary<string, Guid>();

        public VaultApi(string prefix, Guid accountId, string apiKey)
        {
            _accountId = accountId;
            _apiKey = apiKey;
            _listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            if (args.Length != 3 || !Guid.TryParse(args[1], out var accountId))
            {
                Console.Error.WriteLine("usage: PiiVaultApi.exe <prefix, e.g. http://127.0.0.1:5080/> <account id (a Guid)> <API key>");
                Environment.ExitCode = 2;
                return;
            }

            using (var api = new VaultApi(args[0], accountId, args[2]))
            {
                api.Start();
                Console.WriteLine("PII Vault API stand-in listening on " + args[0] + "; Enter or end of input stops it.");
                Console.ReadLine();
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Dispose closed the listener.
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception exception)
                {
                    Reply(context, 500, null, "Error", exception.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();

            if (route == "POST /api/auth/login")
            {
                var login = Read<Login>(request);
                if (login == null || login.AccountId != _accountId || login.ApiKey != _apiKey)
                {
                    Reply(context, 401, null, "Unauthorized", "Unknown account id or API key.");
                    return;
                }

                var token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                _tokens.Add(token);
                Reply(context, 200, new { token });
                return;
            }

            var authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !_tokens.Contains(authorization.Substring("Bearer ".Length)))
            {
                Reply(context, 401, null, "Unauthorized", "A valid bearer token is required.");
                return;
            }

            if (route == "PUT /api/profiles/getpolyid")
            {
                PutProfile(context);
            }
            else if (route == "GET /api/match")
            {
                Reply(context, 200, GetMatches());
            }
            else
            {
                Reply(context, 404, null, "NotFound", "No endpoint " + request.HttpMethod + " " + request.Url.AbsolutePath);
            }
        }

        private void PutProfile(HttpListenerContext context)
        {
            var profile = Read<Profile>(context.Request);
            if (profile == null || string.IsNullOrEmpty(profile.SourceSystemKey))
            {
                Reply(context, 400, null, "BadRequest", "The profile needs a sourceSystemKey.");
                return;
            }

            // One poly id per source system, sub-source system and key; a repeated key keeps it.
            var kept = _profiles.Find(p => p.SourceSystemName == profile.SourceSystemName
                                            && p.SubSourceSystemName == profile.SubSourceSystemName
                                            && p.SourceSystemKey == profile.SourceSystemKey);
            if (kept == null)
            {
                kept = profile;
                kept.PolyId = Guid.NewGuid();
                _profiles.Add(kept);
            }
            kept.FirstName = profile.FirstName;
            kept.LastName = profile.LastName;
            kept.DateOfBirth = profile.DateOfBirth;

            Reply(context, 200, new { index = profile.Index, sourceSystemKey = kept.SourceSystemKey, polyId = kept.PolyId });
        }

        private List<object> GetMatches()
        {
            var matches = new List<object>();
            for (var i = 0; i < _profiles.Count; i++)
            {
                for (var j = i + 1; j < _profiles.Count; j++)
                {
                    var first = _profiles[i];
                    var second = _profiles[j];
                    if (first.PolyId == second.PolyId
                        || !string.Equals(first.FirstName, second.FirstName, StringComparison.OrdinalIgnoreCase)
                        || !string.Equals(first.LastName, second.LastName, StringComparison.OrdinalIgnoreCase)
                        || first.DateOfBirth != second.DateOfBirth)
                    {
                        continue;
                    }

                    // The same pair keeps its match id from one call to the next.
                    var pairKey = first.PolyId + "|" + second.PolyId;
                    if (!_matchIds.TryGetValue(pairKey, out var matchId))
                    {
                        matchId = Guid.NewGuid();
                        _matchIds.Add(pairKey, matchId);
                    }

                    matches.Add(new
                    {
                        matchedProfileListId = matches.Count + 1,
                        subscriptionId = _accountId,
                        matchId,
                        profileId1 = first.PolyId,
                        profileId2 = second.PolyId,
                        matchPrioritySequence = 1,
                        matchedByProcess = MatchRule,
                        confidenceLevel = MatchConfidence
                    });
                }
            }

            return matches;
        }

        private static T Read<T>(HttpListenerRequest request) where T : class
        {
            try
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    return JsonSerializer.Deserialize<T>(reader.ReadToEnd(), JsonOptions);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static void Reply(HttpListenerContext context, int statusCode, object data, string errorStatus = null, string errorMessage = null)
        {
            var envelope = new
            {
                success = errorStatus == null,
                error = errorStatus == null ? null : new { status = errorStatus, message = errorMessage },
                data
            };
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(envelope, JsonOptions));
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private class Login
        {
            public Guid AccountId { get; set; }
            public string ApiKey { get; set; }
        }

        private class Profile
        {
            public string SourceSystemName { get; set; }
            public string SubSourceSystemName { get; set; }
            public string SourceSystemKey { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public DateTime DateOfBirth { get; set; }
            public int Index { get; set; }
            public Guid PolyId { get; set; }
        }
    }
}
