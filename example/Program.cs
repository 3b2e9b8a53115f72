// Stand-in for the app's phone head (Android's MainActivity): starts the app on the headless platform and drives it from the terminal.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HeadlessForms;
using IdentityModel.OidcClient.Browser;
using NordaVio.Mobile;
using NordaVio.Mobile.Services.Settings;
using Plugin.Geolocator;
using Xamarin.Forms;

namespace NordaVio.Example
{
    /// <summary>
    /// Reads the command line, registers the platform services the shared app asks for, applies
    /// optional endpoint and position-file overrides, then builds the app and hands control to a
    /// text screen on the terminal.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 2 on any unknown argument or on a flag that has no value after it, and returns 0
        /// once the text screen's Run comes back.
        /// </summary>
        public static int Main(string[] args)
        {
            string backend = null;
            string gps = null;
            for (int i = 0; i < args.Length; i++)
            {
                // The i + 1 check sends a trailing --backend or --gps with no value to the usage
                // branch, and ++i consumes the value so the loop does not read it as a flag.
                if (args[i] == "--backend" && i + 1 < args.Length)
                {
                    backend = args[++i];
                }
                else if (args[i] == "--gps" && i + 1 < args.Length)
                {
                    gps = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: example [--backend URL] [--gps FILE]");
                    return 2;
                }
            }

            HeadlessPlatform.Init();
            // The sign-in browser below is registered as one shared instance, while the other
            // three services are registered by type.
            DependencyService.Register<INativeFont, NativeFont>();
            DependencyService.Register<INativeNotificationService, NativeNotificationService>();
            DependencyService.Register<INativeAppReview, NativeAppReview>();
            // IdentityDataStore gets its IBrowser from DependencyService when it is built, so this
            // one instance answers every sign-in.
            DependencyService.RegisterSingleton<IBrowser>(new SignInBrowser());

            if (backend != null)
            {
                // A single trailing slash is ensured because the data stores append relative paths
                // such as "api/Amenities?trailid=..." straight onto the endpoint; a value ending
                // in "5000" becomes one ending in "5000/", and a value already ending in "/" is
                // kept as it is.
                var url = backend.EndsWith("/") ? backend : backend + "/";
                var settings = new SettingsService();
                settings.BackendEndpoint = url;
                // One base address serves as the API, the authority, and the geocoder under its
                // arcgis path.
                settings.GeocoderEndpoint = url + "arcgis/rest/services/World/GeocodeServer/";
                settings.AuthorityEndpoint = url;
            }
            if (gps != null)
            {
                // Set only when --gps was given; otherwise the geolocator plugin keeps its
                // default.
                CrossGeolocator.PositionsFile = gps;
            }

            // App is constructed through HeadlessPlatform.Invoke; its constructor opens the
            // database and starts navigation to the home view model.
            HeadlessPlatform.Invoke(() => { new App(); });
            // Run reads from standard input, and Main returns 0 only after Run has returned.
            new TextScreen(Console.In, Console.Out).Run();
            return 0;
        }
    }

    /// <summary>
    /// Font sizes pass through unchanged apart from the cast to float.
    /// </summary>
    public class NativeFont : INativeFont
    {
        public float GetNativeSize(double size)
        {
            return (float)size;
        }
    }

    /// <summary>
    /// Notification updates and the stop request are written to the platform's output instead of
    /// being shown.
    /// </summary>
    public class NativeNotificationService : INativeNotificationService
    {
        public void UpdatedNotification(string text)
        {
            HeadlessPlatform.Output.WriteLine($"notification: {text}");
        }

        public void StopForegroundNotificationService()
        {
            HeadlessPlatform.Output.WriteLine("notification stopped");
        }
    }

    /// <summary>
    /// Only the package name is written to the platform's output.
    /// </summary>
    public class NativeAppReview : INativeAppReview
    {
        public void AppReview(string packageName)
        {
            HeadlessPlatform.Output.WriteLine($"app review: {packageName}");
        }
    }

    /// <summary>
    /// The sign-in browser: asks for a user name and password and posts them to the authorize page,
    /// which answers with a redirect to the app's callback address.
    /// </summary>
    public class SignInBrowser : IBrowser
    {
        /// <summary>
        /// Redirects are not followed, so the authorize page's redirect comes back here with its
        /// Location header intact. The one static client is shared by every sign-in.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>
        /// Returns Success, with the whole callback address as Response, when the post is answered
        /// with a Location that starts with options.EndUrl. Any other answer, including a status
        /// that is not a redirect, gives UnknownError. The cancellation token is passed on to the
        /// post.
        /// </summary>
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            var userName = await HeadlessPlatform.AskAsync("User name");
            var password = await HeadlessPlatform.AskAsync("Password", true);
            // What submitting the authorize page's form sends: its hidden fields (the start address's query) and the two typed in.
            var fields = new Dictionary<string, string>();
            // For example, a start address whose query is "client_id=a&scope=openid+profile" gives
            // the fields client_id = "a" and scope = "openid profile".
            var query = new Uri(options.StartUrl).Query.TrimStart('?');
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Splitting into at most two parts keeps any later '=' in the value. A pair with
                // no '=' maps to an empty string, and a repeated key keeps its last value.
                var parts = pair.Split(new[] { '=' }, 2);
                fields[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : string.Empty;
            }
            // These two are written after the query fields, so a query field named username or
            // password is overwritten.
            fields["username"] = userName;
            fields["password"] = password;
            using (var response = await Http.PostAsync(options.StartUrl, new FormUrlEncodedContent(fields), cancellationToken))
            {
                var location = response.Headers.Location?.OriginalString;
                if (location != null && location.StartsWith(options.EndUrl))
                {
                    return new BrowserResult { ResultType = BrowserResultType.Success, Response = location };
                }
            }
            return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = "Invalid user name or password." };
        }

        /// <summary>
        /// Form encoding writes a space as '+', so '+' is turned back into a space before percent
        /// escapes are decoded; a literal plus arrives as %2B and comes through unchanged.
        /// </summary>
        private static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
