/*
 * Opens the platform share sheet through Xamarin.Essentials, either with plain text under a fixed
 * title or with a link under a title the caller chooses.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NordaVio.Mobile.Helpers
{
    public static class ShareHelper
    {
        public static async Task ShareText(string text)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Text = text,
                Title = "Share Text"
            });
        }

        public static async Task ShareUri(string uri, string title)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = uri,
                Title = title
            });
        }
    }
}
