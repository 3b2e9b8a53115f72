/*
 * Opens pages by view model type. The view type is found by name, then created; if its binding
 * context is not already of the view model type, a new view model is made and set. Home replaces
 * the main page with a fresh navigation stack, every other page is pushed, and then
 * InitializeAsync receives the parameter. RemoveBackStackAsync drops every page below the current
 * one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NordaVio.Mobile.ViewModels;
using NordaVio.Mobile.ViewModels.Base;
using Xamarin.Forms;

namespace NordaVio.Mobile.Services
{
    public class NavigationService
    {
        public Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            return NavigateToAsync(typeof(TViewModel), null);
        }

        public Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase
        {
            return NavigateToAsync(typeof(TViewModel), parameter);
        }

        public async Task RemoveBackStackAsync()
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                // Take(Count - 1) leaves only the top page, and the ToList copy means the stack is
                // not changed while it is being walked.
                foreach (var page in navigationPage.Navigation.NavigationStack.Take(navigationPage.Navigation.NavigationStack.Count - 1).ToList())
                {
                    navigationPage.Navigation.RemovePage(page);
                }
            }
            await Task.FromResult(true);
        }

        private async Task NavigateToAsync(Type viewModelType, object parameter)
        {
            // For example, NordaVio.Mobile.ViewModels.HomeViewModel maps to
            // NordaVio.Mobile.Views.HomeView.
            var viewName = viewModelType.FullName.Replace(".ViewModels.", ".Views.").Replace("ViewModel", "View");
            var viewType = viewModelType.Assembly.GetType(viewName)
                ?? throw new Exception($"No view for {viewModelType.Name}");
            var page = (Page)Activator.CreateInstance(viewType);
            if (!viewModelType.IsInstanceOfType(page.BindingContext))
            {
                page.BindingContext = Activator.CreateInstance(viewModelType);
            }

            // Home is the root of a new navigation stack; every other page is pushed on top.
            if (viewModelType == typeof(HomeViewModel) || !(Application.Current.MainPage is NavigationPage navigationPage))
            {
                Application.Current.MainPage = new NavigationPage(page);
            }
            else
            {
                await navigationPage.PushAsync(page);
            }

            await ((ViewModelBase)page.BindingContext).InitializeAsync(parameter);
        }
    }
}
