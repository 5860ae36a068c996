/*
 * Runs LoginService against the stub export API, which the class fixture starts once for all three
 * tests. One test logs in and then sends the export request itself to check the returned dates;
 * the other two check the error messages for a rejected login and for a missing base URL.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Tf_Wpf_OmegaCsv_Client.Services;
using Xunit;

namespace Tf_Wpf_OmegaCsv_Client.Tests
{
    public class LoginServiceTests : IClassFixture<StubServer>
    {
        private readonly StubServer _stub;

        public LoginServiceTests(StubServer stub)
        {
            _stub = stub;
        }

        // Built as MainWindow builds it, with ApiSettings:BaseUrl pointed at the running stub.
        private IConfiguration StubConfiguration() =>
            new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false)
                .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = _stub.BaseUrl })
                .Build();

        [Fact]
        public async Task Login_ThenExport_ReturnsRowsOfRange()
        {
            var config = StubConfiguration();
            // This passes only if the stub's own appsettings.json lists these credentials under
            // Accounts.
            var token = await new LoginService(config).LoginAsync("speaker", "omega123");
            Assert.False(string.IsNullOrEmpty(token));

            // The request MainWindow.Export sends.
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var from = new DateTime(2026, 6, 13);
            var to = new DateTime(2026, 6, 14);
            // Dates are sent as yyyy-MM-dd, which the stub's DateOnly parameters accept; the stub
            // keeps rows dated 13 through 14 June inclusive.
            string url = config["ApiSettings:BaseUrl"] + $"/api/export/omega?fromDate={from:yyyy-MM-dd}&toDate={to:yyyy-MM-dd}";
            var response = await client.GetAsync(url);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var csv = await response.Content.ReadAsStringAsync();
            // Date is the second semicolon-separated field, so it sits between two separators; 12
            // June falls one day before fromDate.
            Assert.Contains(";2026-06-13;", csv);
            Assert.Contains(";2026-06-14;", csv);
            Assert.DoesNotContain(";2026-06-12;", csv);
        }

        [Fact]
        public async Task Login_WithWrongPassword_Throws()
        {
            var loginService = new LoginService(StubConfiguration());

            // ThrowsAsync requires exactly Exception, not a subclass, so this also fixes the type
            // LoginService throws.
            var ex = await Assert.ThrowsAsync<Exception>(() => loginService.LoginAsync("speaker", "fel"));
            Assert.Equal("Felaktigt användarnamn eller lösenord", ex.Message);
        }

        [Fact]
        public void Constructor_WithoutBaseUrl_ThrowsBeforeAnyRequest()
        {
            var config = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string?>())
                .Build();

            // With no stub involved, the constructor alone must throw.
            var ex = Assert.Throws<Exception>(() => new LoginService(config));
            Assert.Equal("ApiSettings:BaseUrl saknas i appsettings.json", ex.Message);
        }
    }
}
