// Stand-in for a phone's Xamarin.Forms platform services (Android's AndroidPlatformServices), device info and system resources.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HeadlessForms
{
    class PlatformServices : IPlatformServices
    {
        static readonly HttpClient _http = new HttpClient();
        readonly MainLoop _loop;

        public PlatformServices(MainLoop loop)
        {
            _loop = loop;
        }

        public bool IsInvokeRequired => !_loop.IsMainThread;

        /// <summary>
        /// Always light, whatever the host's setting, whereas Xamarin.Forms on Android reports the
        /// system theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            _loop.BeginInvoke(action);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker(_loop);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder();
                foreach (var b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Body: return 14;
                case NamedSize.Header: return 24;
                case NamedSize.Title: return 22;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await _http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Throws, whereas the Android platform returns the app's isolated storage.
            throw new NotSupportedException("No isolated storage on the headless platform.");
        }

        public void OpenUriAction(Uri uri)
        {
            // Only writes the link to the output, whereas on Android the URI is opened by starting
            // an activity.
            HeadlessPlatform.Output.WriteLine($"open {uri}");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            _loop.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            _loop.Quit();
        }

        /// <summary>A rough size estimate: text is 0.6 em wide per character and 1.3 em high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double width;
            double height;
            if (view is Image || view is ImageButton)
            {
                width = view.WidthRequest >= 0 ? view.WidthRequest : 24;
                height = view.HeightRequest >= 0 ? view.HeightRequest : 24;
            }
            else
            {
                var fontSize = view is IFontElement font && font.FontSize > 0 ? font.FontSize : 14;
                var text = TextOf(view);
                // The size comes from the character count and the font size, not from measuring a
                // native control as Android does: a 10-character label at font size 14 gets 84
                // wide by 18.2 high.
                width = text.Length * 0.6 * fontSize;
                height = 1.3 * fontSize;
                if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
                {
                    height *= Math.Ceiling(width / widthConstraint);
                    width = widthConstraint;
                }
                if (view is Button || view is InputView || view is Picker || view is DatePicker || view is TimePicker)
                {
                    height = 40;
                    width = Math.Max(width, 40);
                }
                else if (text.Length == 0)
                {
                    width = 40;
                    height = 40;
                }
            }
            var size = new Size(width, height);
            return new SizeRequest(size, size);
        }

        static string TextOf(VisualElement view)
        {
            switch (view)
            {
                case Label label:
                    return TextScreen.LabelText(label);
                case Button button:
                    return button.Text ?? "";
                case InputView input:
                    return !string.IsNullOrEmpty(input.Text) ? input.Text : input.Placeholder ?? "";
                case Picker picker:
                    return picker.Title ?? "";
                default:
                    return "";
            }
        }
    }

    class LoopTicker : Ticker
    {
        readonly MainLoop _loop;
        int _run;

        public LoopTicker(MainLoop loop)
        {
            _loop = loop;
        }

        protected override void EnableTimer()
        {
            var run = ++_run;
            _loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (run != _run)
                    return false;
                SendSignals(-1);
                return run == _run;
            });
        }

        protected override void DisableTimer()
        {
            _run++;
        }
    }

    class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed 360x640 at scale 1 instead of the real display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(360, 640);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 1;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Empty, so the Device.Styles entries that Android supplies are absent here.
            return new ResourceDictionary();
        }
    }
}
