/*
 * Signs the user in and renews tokens through an OpenID Connect client built once per instance.
 * The authority comes from the settings and the browser from DependencyService, so an IBrowser
 * must be registered before an instance is created. The redirect address is where a successful
 * browser sign-in has to end.
 */
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;
using NordaVio.Mobile.Services.Settings;
using Xamarin.Forms;

namespace NordaVio.Mobile.Services
{
    public class IdentityDataStore
    {
        private readonly OidcClient client;

        public IdentityDataStore()
        {
            client = new OidcClient(new OidcClientOptions
            {
                Authority = new SettingsService().AuthorityEndpoint,
                ClientId = "nordavio.mobile",
                Scope = "openid profile offline_access",
                RedirectUri = "nordavio://callback",
                Browser = DependencyService.Get<IBrowser>()
            });
        }

        public async Task<LoginResult> LoginAsync()
        {
            return await client.LoginAsync(new LoginRequest());
        }

        public async Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken)
        {
            return await client.RefreshTokenAsync(refreshToken);
        }
    }
}
