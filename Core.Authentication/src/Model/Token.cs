/*
 * The access token of the token endpoint. new Token(AccountType) loads the token stored for that
 * account type; Save and Remove keep it in LocalStorage under that type.
 */
using Core.Utility;
using Newtonsoft.Json;

namespace Core.Authentication.Model
{
    public class Token
    {
        private const string KeyAccessToken = "Core.Authentication.Model.Token.AccessToken.";

        public Token()
        {
        }

        public Token(AccountType accountType)
        {
            AccountType = accountType;
            AccessToken = LocalStorage.GetString(KeyAccessToken + accountType);
        }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonIgnore]
        public AccountType AccountType { get; set; }

        public void Save()
        {
            LocalStorage.Save(KeyAccessToken + AccountType, AccessToken);
            LocalStorage.Commit();
        }

        public void Remove()
        {
            AccessToken = null;
            LocalStorage.Remove(KeyAccessToken + AccountType);
            LocalStorage.Commit();
        }
    }
}
