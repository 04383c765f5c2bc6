/*
 * Logs in to the vault by posting the account id and API key to the login path under the base URL.
 * On success it sets tokenSet and writes the token into the TokenModel given to the constructor,
 * which is how the caller receives it. On failure the flag stays false and the model is left
 * unchanged.
 */
using PIIVaultMelletraPlugin.Models;
using System;
using System.Threading.Tasks;

namespace PIIVaultMelletraPlugin.Helpers
{
    internal class TokenHelper
    {
        public bool tokenSet = false;

        private string token { get; set; }

        private TokenModel _tokenModel;

        public TokenHelper(TokenModel tokenModel)
        {
            _tokenModel = tokenModel;
        }
        public async Task<bool> GetTokenAsync(PiiVaultEnvironment environment, HttpService httpService)
        {
            var retBool = false;
            var model = new LoginModel
            {
                AccountId = environment.AccountId,
                ApiKey = environment.ApiKey
            };
            var response = await httpService.PostAsync<TokenModel>(environment.BaseApiUrl + "/api/auth/login", model);

            if (response.Success)
            {

                tokenSet = true;
                token = response.Data.Token;
                _tokenModel.Token = token;
                retBool = true;

            }
            else
            {
                token = null;
            }

            return retBool;
        }

    }
}
