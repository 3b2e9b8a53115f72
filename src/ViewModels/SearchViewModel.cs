/*
 * Sends typed search text to the ArcGIS suggestion store, shows the results in Items, and passes a
 * tapped suggestion to the home page.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using NordaVio.Mobile.ViewModels.Base;
using Xamarin.Forms;
using System.Windows.Input;
using SQLite;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.Services;

namespace NordaVio.Mobile.ViewModels
{
    public class SearchViewModel : ViewModelBase
    {
        private ObservableCollection<Suggestion> items;
        /// <summary>
        /// The setter raises no change notification. The list is created once in the constructor
        /// and updated in place, and ObservableCollection reports those changes itself.
        /// </summary>
        public ObservableCollection<Suggestion> Items { get => items; set => items = value; }

        public Command SearchCommand { get; set; }

        public ICommand SearchItemTappedCommand
        {
            get
            {
                return new Command(async (obj) => await SearchItemTapped(obj));
            }
        }

        /// <summary>
        /// The tapped item is passed as navigation data to HomeViewModel after the back stack is
        /// removed.
        /// </summary>
        async Task SearchItemTapped(object obj)
        {
            await NavigationService.RemoveBackStackAsync();
            await NavigationService.NavigateToAsync<HomeViewModel>(obj); 
        }

        public SearchViewModel()
        {
            Title = "Search";

            Items = new ObservableCollection<Suggestion>();

            SearchCommand = new Command<string>(async (string text) => await ExecuteSearchCommand(text));
        }

        async Task ExecuteSearchCommand(string text)
        {
            try
            {
                // At least four characters are needed: "Park" searches, while "Par" or null
                // returns early and leaves the previous results in Items.
                if (text?.Length > 3)
                {
                    IsBusy = true;

                    var arcgisDataStore = new ArcGISDataStore();

                    var arcgisSuggestions = await arcgisDataStore.GetItemsAsync(text);
                    // Cleared only after the new suggestions arrive, so the old list stays visible
                    // during the request; on failure the catch clears it.
                    Items.Clear();

                    foreach (var suggestion in arcgisSuggestions)
                    {
                        Items.Add(suggestion);
                    }
                }
                else
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                Items.Clear();
                await Application.Current.MainPage.DisplayAlert("Alert", "Error: " + ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }

        }
    }
}
