/*
 * xUnit builds a new instance of this class for every test and disposes it afterwards. Each test
 * therefore gets its own API with a fresh account id, no tokens and no profiles. The helpers chain
 * as the plug-in does: TokenHelper logs in through an HttpService without a token and stores the
 * token in a TokenModel. A second HttpService then carries that token for profile puts and match
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PIIVaultMelletraPlugin.Helpers;
using PIIVaultMelletraPlugin.Models;
using PiiVaultApi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The plug-in's vault calls against the PII Vault API stand-in, started in-process on a free
    /// loopback port.
    /// </summary>
    public class VaultApiTests : IDisposable
    {
        private const string ApiKey = "test-api-key";
        private readonly Guid _accountId = Guid.NewGuid();
        private readonly VaultApi _api;
        private readonly PiiVaultEnvironment _environment;

        public VaultApiTests()
        {
            // Binding to port 0 lets the system pick a free port, which is read back and released
            // for the API to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _api = new VaultApi("http://127.0.0.1:" + port + "/", _accountId, ApiKey);
            _api.Start();
            // The environment points at the same address without the trailing slash that the
            // listener prefix needs.
            _environment = new PiiVaultEnvironment { BaseApiUrl = "http://127.0.0.1:" + port, AccountId = _accountId, ApiKey = ApiKey };
        }

        public void Dispose()
        {
            _api.Dispose();
        }

        private static TokenHelper Login(PiiVaultEnvironment environment, TokenModel tokenModel)
        {
            var tokenHelper = new TokenHelper(tokenModel);
            // Blocks until the login task ends, so tokenSet can be read as soon as this returns.
            Task.WaitAll(tokenHelper.GetTokenAsync(environment, new HttpService(environment)));
            return tokenHelper;
        }

        private HttpService LoggedInService()
        {
            var tokenModel = new TokenModel();
            Assert.True(Login(_environment, tokenModel).tokenSet);
            return new HttpService(tokenModel.Token, _environment);
        }

        /// <summary>
        /// Every profile shares one last name and birth date, so only the source key and first name
        /// vary between calls.
        /// </summary>
        private static Guid? GetPolyId(HttpService service, string key, string firstName)
        {
            var profile = new ProfileRequestModel.Profile { SourceSystemKey = key, FirstName = firstName, LastName = "Lee", DateOfBirth = new DateTime(1980, 1, 2) };
            var response = service.PutAsync<ProfileResponseModel.Datum>("api/profiles/GetPolyId", profile).Result;
            Assert.True(response.Success);
            return response.Data.PolyId;
        }

        [Fact]
        public void LoginSetsTokenOnlyForTheRightKey()
        {
            var tokenModel = new TokenModel();
            Assert.True(Login(_environment, tokenModel).tokenSet);
            Assert.False(string.IsNullOrEmpty(tokenModel.Token));

            var wrongKey = new PiiVaultEnvironment { BaseApiUrl = _environment.BaseApiUrl, AccountId = _accountId, ApiKey = "wrong" };
            Assert.False(Login(wrongKey, new TokenModel()).tokenSet);

            // What GetEnvironment gives while the editor's placeholders are in place.
            Assert.False(Login(new PiiVaultEnvironment(), new TokenModel()).tokenSet);
        }

        [Fact]
        public void SameKeyGetsSamePolyIdAndAnotherKeyANewOne()
        {
            var service = LoggedInService();

            var first = GetPolyId(service, "K1", "Ann");
            Assert.NotNull(first);
            // Repeating K1 returns the poly id already stored for it, while K2 is a new key and
            // gets a new one.
            Assert.Equal(first, GetPolyId(service, "K1", "Ann"));
            Assert.NotEqual(first, GetPolyId(service, "K2", "Bob"));
        }

        [Fact]
        public void MatchesPairTwoKeysOfOnePersonAndNeedAToken()
        {
            var service = LoggedInService();
            var first = GetPolyId(service, "K1", "Ann");
            // Ann and ANN compare equal regardless of case, and the two profiles share last name
            // and birth date, so K1 and K2 form the only match. Bob matches neither.
            var second = GetPolyId(service, "K2", "ANN");
            GetPolyId(service, "K3", "Bob");

            var matches = service.GetAsync<List<MatchedProfileModel>>("/api/match").Result;

            Assert.True(matches.Success);
            var match = Assert.Single(matches.Data);
            // K1 was stored first, so its poly id comes back as ProfileId1.
            Assert.Equal(first, match.ProfileId1);
            Assert.Equal(second, match.ProfileId2);

            // A service made without a token is refused, and the error envelope carries a
            // non-empty status.
            var anonymous = new HttpService(_environment).GetAsync<List<MatchedProfileModel>>("/api/match").Result;
            Assert.False(anonymous.Success);
            Assert.False(string.IsNullOrEmpty(anonymous.Error.Status));
        }
    }
}
