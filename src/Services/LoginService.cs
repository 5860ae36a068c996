/*
 * Logs a user in against the API. The constructor reads ApiSettings:BaseUrl and throws if it is
 * blank, so a misconfigured client fails before any request is sent. LoginAsync posts the user
 * name and password as JSON to /api/auth/login and returns the token field of the JSON reply.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Tf_Wpf_OmegaCsv_Client.Services
{
    public class LoginResult
    {
        /// <summary>
        /// Receives the token property of the login reply.
        /// </summary>
        public string token {  get; set; }
    }

    public class LoginService
    {
        // One service is built per login click, so all of them share one HttpClient.
        private static readonly HttpClient _http = new HttpClient();
        private readonly string _baseUrl;

        public LoginService(IConfiguration config)
        {
            _baseUrl = config["ApiSettings:BaseUrl"];

            if (string.IsNullOrWhiteSpace(_baseUrl))
                throw new Exception("ApiSettings:BaseUrl saknas i appsettings.json");
        }

        public async Task<string> LoginAsync(string userName, string password)
        {
            // Anonymous object whose property names become the lowercase JSON keys username and
            // password.
            var request = new
            {
                username = userName,
                password = password
            };

            using var response = await _http.PostAsJsonAsync(
                _baseUrl + "/api/auth/login", request);

            // Only 401 means wrong credentials; any other failure is reported as a server error.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                throw new Exception("Felaktigt användarnamn eller lösenord");
            if (!response.IsSuccessStatusCode)
                throw new Exception($"Fel från servern: {response.StatusCode}");

            var result = await response.Content.ReadFromJsonAsync<LoginResult>();
            return result!.token;
        }
    }

}
