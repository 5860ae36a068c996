using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Tf_Wpf_OmegaCsv_Client.Services;
using Xunit;

namespace Tf_Wpf_OmegaCsv_Client.Tests
{
    public class LoginServiceTests
    {
        [Fact]
        public void Constructor_WithoutBaseUrl_ThrowsBeforeAnyRequest()
        {
            var config = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string?>())
                .Build();

            var ex = Assert.Throws<Exception>(() => new LoginService(config));
            Assert.Equal("ApiSettings:BaseUrl saknas i appsettings.json", ex.Message);
        }
    }
}
