// Stand-in for Xamarin.Essentials (the served package throws on every device call here): share sheet, network state and app id.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public string Text { get; set; }

        public string Uri { get; set; }

        public string Title { get; set; }
    }

    public static class Share
    {
        /// <summary>
        /// The phone's share sheet: writes `share &lt;Uri or Text&gt; (&lt;Title&gt;)` to the console.
        /// </summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.Out.WriteLine($"share {request.Uri ?? request.Text} ({request.Title})");
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet when any network interface, loopback included, is up.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.OperationalStatus == OperationalStatus.Up
                    // Linux reports the loopback's state as unknown while it works.
                    || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Unknown));
                return up ? NetworkAccess.Internet : NetworkAccess.None;
            }
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// "com." and the entry assembly's name in lower case.
        /// </summary>
        public static string PackageName
        {
            get { return "com." + (Assembly.GetEntryAssembly()?.GetName().Name ?? "unknown").ToLowerInvariant(); }
        }
    }
}
