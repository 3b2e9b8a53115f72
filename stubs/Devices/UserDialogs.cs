// Stand-in for the Acr.UserDialogs library (not served here): alerts shown as the main page's alert dialog.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// Shows the alert on the main thread; the task ends when the user dismisses it.
        /// </summary>
        public Task Alert(string message, string title = null, string okText = null)
        {
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Application.Current.MainPage.DisplayAlert(title, message, okText ?? "OK");
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
