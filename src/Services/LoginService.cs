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
        /// Lowercase name matching the JSON field. ReadFromJsonAsync uses web defaults, which match
        /// case-insensitively.
        /// </summary>
        public string token {  get; set; }
    }

    public class LoginService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public LoginService(IConfiguration config)
        {
            // Each LoginService owns its own HttpClient, and one service is built per login click.
            _http = new HttpClient();
            _baseUrl = config["ApiSettings:BaseUrl"];

            // Checked here so a missing base URL fails before any request is sent.
            if (string.IsNullOrWhiteSpace(_baseUrl))
                throw new Exception("ApiSettings:BaseUrl saknas i appsettings.json");
        }

        public async Task<string> LoginAsync(string userName, string password)
        {
            var request = new
            {
                username = userName,
                password = password
            };

            var response = await _http.PostAsJsonAsync(
                _baseUrl + "/api/auth/login", request);

            // Every non-success status is reported as wrong credentials.
            if (!response.IsSuccessStatusCode)
                throw new Exception("Felaktigt användarnamn eller lösenord");

            var result = await response.Content.ReadFromJsonAsync<LoginResult>();
            return result!.token;
        }
    }

}
