using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using Draroro;

// Microsoft Graph authentication via the OAuth client credentials flow.
// Caches one token per (tenant + client id) until shortly before expiry,
// and is thread safe.
internal static class Tokens
{
    // One shared client for the whole process.
    private static readonly HttpClient _http = new HttpClient();

    private static readonly Dictionary<string, CachedToken> _cache = new Dictionary<string, CachedToken>();
    private static readonly object _cacheLock = new object();

    public static string GetAccessToken(string TenantID, string ClientID, string ClientSecret)
    {
        string key = TenantID + "|" + ClientID;

        lock (_cacheLock)
        {
            CachedToken cached;
            if (_cache.TryGetValue(key, out cached) && DateTime.UtcNow < cached.Expiry)
                return cached.Token;

            GraphTokenResponse response = RequestToken(TenantID, ClientID, ClientSecret);

            _cache[key] = new CachedToken
            {
                Token = response.AccessToken,
                Expiry = DateTime.UtcNow.AddSeconds(response.ExpiresIn - 300)
            };

            return response.AccessToken;
        }
    }

    private static GraphTokenResponse RequestToken(string TenantID, string ClientID, string ClientSecret)
    {
        var form = new Dictionary<string, string>();
        form.Add("grant_type", "client_credentials");
        form.Add("client_id", ClientID);
        form.Add("client_secret", ClientSecret);
        form.Add("scope", "https://graph.microsoft.com/.default");

        using (var content = new FormUrlEncodedContent(form))
        using (HttpResponseMessage response = _http.PostAsync("https://login.microsoftonline.com/" + Uri.EscapeDataString(TenantID) + "/oauth2/v2.0/token", content).GetAwaiter().GetResult())
        {
            string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new ApplicationException($"Microsoft Graph token request failed ({(int)response.StatusCode} {response.ReasonPhrase}): {body}");
            }

            GraphTokenResponse token = Json.FromJson<GraphTokenResponse>(body);
            if (string.IsNullOrEmpty(token.AccessToken))
            {
                throw new ApplicationException("Microsoft Graph token response did not contain an access token: " + body);
            }

            return token;
        }
    }

    private class CachedToken
    {
        public string Token;
        public DateTime Expiry;
    }
}
