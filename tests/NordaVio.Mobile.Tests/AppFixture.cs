using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HeadlessForms;
using IdentityModel.OidcClient.Browser;
using Microsoft.AspNetCore.Builder;
using NordaVio.Example;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.ViewModels;
using NordaVio.Mobile.Views;
using Xamarin.Forms;
using Xunit;

namespace NordaVio.Mobile.Tests
{
    /// <summary>
    /// The app as the example head starts it, on the headless platform, against the back end
    /// stand-in on a free port, with its data folder in a temporary folder.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        private readonly WebApplication backend;

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("nordavio").FullName);
            backend = Backend.BackendApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            backend.StartAsync().Wait();
            Url = backend.Urls.First() + "/";

            var settings = new SettingsService();
            settings.BackendEndpoint = Url;
            settings.GeocoderEndpoint = Url + "arcgis/rest/services/World/GeocodeServer/";
            settings.AuthorityEndpoint = Url;

            HeadlessPlatform.Init();
            DependencyService.Register<INativeFont, NativeFont>();
            DependencyService.Register<INativeNotificationService, NativeNotificationService>();
            DependencyService.Register<INativeAppReview, NativeAppReview>();
            DependencyService.RegisterSingleton<IBrowser>(new SignInBrowser());
            HeadlessPlatform.Invoke(() => { new App(); });
        }

        public string Url { get; }

        /// <summary>
        /// The top page of the app's navigation stack.
        /// </summary>
        public static Page TopPage => ((NavigationPage)Application.Current.MainPage).CurrentPage;

        /// <summary>
        /// Runs a user's action on the main loop until the work it started is done; alerts and
        /// questions are answered in order.
        /// </summary>
        public static void Run(Action action, params string[] answers)
        {
            var loop = HeadlessPlatform.Loop;
            var next = 0;
            var task = loop.Run(action);
            while (!loop.RunUntilSettled(TimeSpan.FromSeconds(30)))
            {
                var prompt = HeadlessPlatform.WaitingPrompt ?? throw new TimeoutException("The app is still busy.");
                Assert.True(next < answers.Length, "No answer for: " + prompt.Text);
                prompt.Answer(answers[next++]);
            }
            Assert.True(next == answers.Length, "Unasked: " + string.Join(", ", answers.Skip(next)));
            if (task.IsFaulted)
            {
                throw task.Exception.GetBaseException();
            }
            var errors = loop.TakeErrors();
            if (errors.Count > 0)
            {
                throw new AggregateException(errors);
            }
        }

        /// <summary>
        /// A new home page, as Logout and Save return to it.
        /// </summary>
        public static HomeViewModel Home()
        {
            Run(() => new Services.NavigationService().NavigateToAsync<HomeViewModel>());
            return (HomeViewModel)TopPage.BindingContext;
        }

        /// <summary>
        /// Opens a trail of the home page's list as a tap on its row does.
        /// </summary>
        public static TrailDetailViewModel OpenTrail(string name)
        {
            var home = Home();
            Run(() => home.TrailTappedCommand.Execute(home.Trails.First(t => t.name == name)));
            return (TrailDetailViewModel)TopPage.BindingContext;
        }

        public static IEnumerable<Element> Descendants(Element element)
        {
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
        }

        public static void SignIn(string userName = "hiker", string password = "trails123")
        {
            var home = Home();
            Run(() => home.LoginCommand.Execute(null), userName, password);
        }

        public static void SignOut()
        {
            var settings = new SettingsService();
            settings.AuthAccessToken = string.Empty;
            settings.AuthUserID = string.Empty;
        }

        public void Dispose()
        {
            backend.StopAsync().Wait();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
