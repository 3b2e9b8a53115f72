/*
 * Lets the user pick a country and then one of its states or provinces, fetch all offline trail
 * records for that territory page by page, and store them locally in one save. The constructor
 * fills a fixed country list and a fixed territory list. Choosing a country rebuilds
 * QueriedTerritories from Territories and clears the territory choice, so the territory picker
 * offers only that country's entries. The download command reads SelectedTerritory, pages through
 * OfflineTrailsDataStore until a short page arrives, reports progress through StatusText, then
 * hands the whole collection to OfflineDataStore. The logout command wipes stored auth values and
 * opens the home page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microcharts;
using NordaVio.Mobile.Models;
using NordaVio.Mobile.Models.Trails;
using NordaVio.Mobile.Services;
using NordaVio.Mobile.Services.Settings;
using NordaVio.Mobile.ViewModels.Base;
using Xamarin.Forms;

namespace NordaVio.Mobile.ViewModels
{
    public class OfflineDownloadViewModel : ViewModelBase
    {
        /// <summary>
        /// Created in the constructor and used only by ExecuteLogout to clear the stored auth
        /// values.
        /// </summary>
        SettingsService _settingsService;

        public OfflineDownloadViewModel()
        {
            // Each name here must equal a country string used in PopulateTerritories exactly,
            // because SelectedCountry filters territories by plain string equality. A country name
            // with no matching entries gives an empty territory list.
            Countries = new List<country>();
            Countries.Add(new country() { name = "US" });
            Countries.Add(new country() { name = "Canada" });
            Countries.Add(new country() { name = "Mexico" });
            _settingsService = new SettingsService();


            Title = "Offineline Trails";

            // Territories must exist before PopulateTerritories runs, since that method only
            // appends to it. Calling it a second time would add every entry again.
            Territories = new List<territories>();
            this.PopulateTerritories();

        }
        /// <summary>
        /// Progress and result text for the download; it is overwritten after each fetched page and
        /// at each save stage.
        /// </summary>
        private string statusText;
        public string StatusText
        {
            get { return statusText; }
            set
            {
                statusText = value;
                RaisePropertyChanged(() => StatusText);
            }
        }

        /// <summary>
        /// The full list for all three countries; the pickers never show it directly, only the
        /// filtered copy in QueriedTerritories.
        /// </summary>
        private IList<territories> territories;
        public IList<territories> Territories
        {
            get { return territories; }
            set
            {
                territories = value;
                RaisePropertyChanged(() => Territories);
            }
        }

        /// <summary>
        /// Territories of the selected country, sorted by name. It is replaced with a new list on
        /// each non-null country selection and stays null until the first one.
        /// </summary>
        private IList<territories> queriedTerritories;
        public IList<territories> QueriedTerritories
        {
            get { return queriedTerritories; }
            set
            {
                queriedTerritories = value;
                RaisePropertyChanged(() => QueriedTerritories);
            }
        }

        /// <summary>
        /// The territory the download command works on. It is cleared whenever a country is chosen,
        /// so a territory from another country cannot stay selected.
        /// </summary>
        private territories selectedTerritory;

        public territories SelectedTerritory
        {
            get { return selectedTerritory; }
            set
            {
                selectedTerritory = value;
                RaisePropertyChanged(() => SelectedTerritory);

            }
        }

        private IList<country> countries;
        public IList<country> Countries
        {
            get { return countries; }
            set
            {
                countries = value;
                RaisePropertyChanged(() => Countries);
            }
        }

        private country selectedCountry;

        public country SelectedCountry
        {
            get { return selectedCountry; }
            set
            {
                selectedCountry = value;
                // A null selection keeps the previous QueriedTerritories and SelectedTerritory as
                // they are. Otherwise the list is filtered by exact country name and sorted. For
                // example, choosing Canada yields its 13 entries from Alberta to Yukon Territory
                // in name order, whatever their order in PopulateTerritories.
                if (value != null)
                {
                    QueriedTerritories = new List<territories>(Territories.Where(x => x.country == value.name).OrderBy(x => x.name));
                    SelectedTerritory = null;
                }
                RaisePropertyChanged(() => SelectedCountry);

            }
        }

        #region Commands
        /// <summary>
        /// Each read of the property builds a new Command wrapping the async method. Exceptions are
        /// handled inside ExecuteDownloadTerritoryCommand, not by the command.
        /// </summary>
        public System.Windows.Input.ICommand LogoutCommand
        {
            get
            {
                return new Command(async () => await ExecuteLogout());
            }
        }

        public System.Windows.Input.ICommand DownloadTerritoryCommand
        {
            get
            {
                return new Command(async () => await ExecuteDownloadTerritoryCommand());
            }
        }

        /// <summary>
        /// Adds the fixed territory list, each entry tagged with the country name it belongs to.
        /// The order of the adds does not affect display, since SelectedCountry sorts the filtered
        /// list by name.
        /// </summary>
        void PopulateTerritories()
        {

            Territories.Add(new territories { country = "Canada", name = "Alberta" });
            Territories.Add(new territories { country = "Canada", name = "British Columbia" });
            Territories.Add(new territories { country = "Canada", name = "Manitoba" });
            Territories.Add(new territories { country = "Canada", name = "New Brunswick" });
            Territories.Add(new territories { country = "Canada", name = "Newfoundland and Labrador" });
            Territories.Add(new territories { country = "Canada", name = "Northwest Territories" });
            Territories.Add(new territories { country = "Canada", name = "Yukon Territory" });
            Territories.Add(new territories { country = "US", name = "Maryland" });
            Territories.Add(new territories { country = "Canada", name = "Nova Scotia" });
            Territories.Add(new territories { country = "Canada", name = "Nunavut" });
            Territories.Add(new territories { country = "Mexico", name = "Aguascalientes" });
            Territories.Add(new territories { country = "Mexico", name = "Chiapas" });
            Territories.Add(new territories { country = "US", name = "Massachusetts" });
            Territories.Add(new territories { country = "Canada", name = "Ontario" });
            Territories.Add(new territories { country = "Canada", name = "Prince Edward Island" });
            Territories.Add(new territories { country = "Canada", name = "Quebec" });
            Territories.Add(new territories { country = "Canada", name = "Saskatchewan" });
            Territories.Add(new territories { country = "Mexico", name = "Baja California" });
            Territories.Add(new territories { country = "Mexico", name = "Campeche" });
            Territories.Add(new territories { country = "Mexico", name = "Baja California Sur" });
            Territories.Add(new territories { country = "Mexico", name = "Chihuahua" });
            Territories.Add(new territories { country = "Mexico", name = "Guerrero" });
            Territories.Add(new territories { country = "Mexico", name = "Coahuila" });
            Territories.Add(new territories { country = "Mexico", name = "Colima" });
            Territories.Add(new territories { country = "Mexico", name = "Distrito Federal" });
            Territories.Add(new territories { country = "Mexico", name = "Hidalgo" });
            Territories.Add(new territories { country = "Mexico", name = "Durango" });
            Territories.Add(new territories { country = "Mexico", name = "Guanajuato" });
            Territories.Add(new territories { country = "US", name = "Mississippi" });
            Territories.Add(new territories { country = "Mexico", name = "Jalisco" });
            Territories.Add(new territories { country = "US", name = "Michigan" });
            Territories.Add(new territories { country = "Mexico", name = "Mexico" });
            Territories.Add(new territories { country = "Mexico", name = "Michoacan" });
            Territories.Add(new territories { country = "Mexico", name = "Morelos" });
            Territories.Add(new territories { country = "Mexico", name = "Nayarit" });
            Territories.Add(new territories { country = "Mexico", name = "Nuevo Leon" });
            Territories.Add(new territories { country = "US", name = "Minnesota" });
            Territories.Add(new territories { country = "Mexico", name = "Oaxaca" });
            Territories.Add(new territories { country = "Mexico", name = "Quintana Roo" });
            Territories.Add(new territories { country = "Mexico", name = "Puebla" });
            Territories.Add(new territories { country = "Mexico", name = "Queretaro" });
            Territories.Add(new territories { country = "US", name = "Arizona" });
            Territories.Add(new territories { country = "US", name = "Arkansas" });
            Territories.Add(new territories { country = "US", name = "California" });
            Territories.Add(new territories { country = "Mexico", name = "San Luis Potosi" });
            Territories.Add(new territories { country = "US", name = "Colorado" });
            Territories.Add(new territories { country = "US", name = "Connecticut" });
            Territories.Add(new territories { country = "US", name = "Delaware" });
            Territories.Add(new territories { country = "US", name = "District of Columbia" });
            Territories.Add(new territories { country = "US", name = "Florida" });
            Territories.Add(new territories { country = "US", name = "Georgia" });
            Territories.Add(new territories { country = "US", name = "Hawaii" });
            Territories.Add(new territories { country = "Mexico", name = "Sinaloa" });
            Territories.Add(new territories { country = "US", name = "Idaho" });
            Territories.Add(new territories { country = "US", name = "Illinois" });
            Territories.Add(new territories { country = "US", name = "Indiana" });
            Territories.Add(new territories { country = "Mexico", name = "Sonora" });
            Territories.Add(new territories { country = "Mexico", name = "Tabasco" });
            Territories.Add(new territories { country = "US", name = "Iowa" });
            Territories.Add(new territories { country = "US", name = "Kansas" });
            Territories.Add(new territories { country = "Mexico", name = "Tamaulipas" });
            Territories.Add(new territories { country = "Mexico", name = "Tlaxcala" });
            Territories.Add(new territories { country = "US", name = "Kentucky" });
            Territories.Add(new territories { country = "US", name = "Louisiana" });
            Territories.Add(new territories { country = "US", name = "Maine" });
            Territories.Add(new territories { country = "Mexico", name = "Veracruz" });
            Territories.Add(new territories { country = "Mexico", name = "Yucatan" });
            Territories.Add(new territories { country = "Mexico", name = "Zacatecas" });
            Territories.Add(new territories { country = "US", name = "Alabama" });
            Territories.Add(new territories { country = "US", name = "Alaska" });
            Territories.Add(new territories { country = "US", name = "Missouri" });
            Territories.Add(new territories { country = "US", name = "Montana" });
            Territories.Add(new territories { country = "US", name = "Nebraska" });
            Territories.Add(new territories { country = "US", name = "Nevada" });
            Territories.Add(new territories { country = "US", name = "New Hampshire" });
            Territories.Add(new territories { country = "US", name = "New Jersey" });
            Territories.Add(new territories { country = "US", name = "New Mexico" });
            Territories.Add(new territories { country = "US", name = "New York" });
            Territories.Add(new territories { country = "US", name = "North Carolina" });
            Territories.Add(new territories { country = "US", name = "North Dakota" });
            Territories.Add(new territories { country = "US", name = "Ohio" });
            Territories.Add(new territories { country = "US", name = "Oklahoma" });
            Territories.Add(new territories { country = "US", name = "Oregon" });
            Territories.Add(new territories { country = "US", name = "Pennsylvania" });
            Territories.Add(new territories { country = "US", name = "Rhode Island" });
            Territories.Add(new territories { country = "US", name = "South Carolina" });
            Territories.Add(new territories { country = "US", name = "South Dakota" });
            Territories.Add(new territories { country = "US", name = "Tennessee" });
            Territories.Add(new territories { country = "US", name = "Texas" });
            Territories.Add(new territories { country = "US", name = "Utah" });
            Territories.Add(new territories { country = "US", name = "Vermont" });
            Territories.Add(new territories { country = "US", name = "Virginia" });
            Territories.Add(new territories { country = "US", name = "Washington" });
            Territories.Add(new territories { country = "US", name = "West Virginia" });
            Territories.Add(new territories { country = "US", name = "Wisconsin" });
            Territories.Add(new territories { country = "US", name = "Wyoming" });

        }

        async Task ExecuteDownloadTerritoryCommand()
        {
            try {
                // The selection is copied once, so the whole run, including every status message,
                // uses the same territory even if the user picks another one meanwhile. With
                // nothing selected the method does nothing and StatusText is left unchanged.
                var territory = SelectedTerritory;
                if (territory != null)
                {

                    var TerritoryTrails = new ObservableCollection<OfflineTrailsDB>();
                    var offlineTrailsDataStore = new OfflineTrailsDataStore();

                    // amtReturned starts at the page size so the loop body runs at least once;
                    // offset advances by one page per request.
                    int offset = 0;
                    int amtReturned = 250;

                    // Fetching continues only while a page comes back full. For 600 trails, the
                    // requests at offsets 0, 250 and 500 return 250, 250 and 100, and the short
                    // page ends the loop. For exactly 500 trails, a third request at offset 500
                    // returns 0 and ends it. This relies on a full page from GetItemsAsync holding
                    // exactly 250 items; with any other full-page size the loop stops after the
                    // first request.
                    while (amtReturned == 250)
                    {
                        // GetItemsAsync receives the territory name and the current offset; its
                        // result is copied into a collection so Count and enumeration work on one
                        // snapshot.
                        var page = new ObservableCollection<OfflineTrailsDB>(await offlineTrailsDataStore.GetItemsAsync(territory.name, offset));
                        amtReturned = page.Count();
                        offset += 250;
                        foreach (var trail in page)
                        {
                            TerritoryTrails.Add(trail);
                        }

                        // Updated after every page so the user sees the running total while
                        // requests continue.
                        StatusText = $"{TerritoryTrails.Count} trails downloaded so far.";

                    }

                    // All pages are held in memory and saved together only after the loop. A
                    // failure on any page therefore leaves nothing saved for this territory.
                    StatusText = $"Saving {TerritoryTrails.Count} trails from {territory.name} to local storage.";

                    // Save Trails to SQlite
                    var offlineDataStore = new OfflineDataStore();
                    // App.spatialite is passed as the target store. The call is not awaited, so
                    // the save finishes before the final status message is set.
                    offlineDataStore.SaveOfflineTrails(App.spatialite, TerritoryTrails);
                    StatusText = $"Finished saving {TerritoryTrails.Count} trails from {territory.name} to local storage.";
                }

            }
            catch (Exception ex)
            {
                // Any failure, whether from fetching or saving, replaces the status text and shows
                // the exception message in an alert; the trails fetched so far are discarded.
                this.StatusText = "Sorry, Error saving trails to local storage.";
                await Application.Current.MainPage.DisplayAlert("Alert", "Error: " + ex.Message, "OK");
            }
        }

        /// <summary>
        /// Clears four stored auth values, then removes the back stack and opens HomeViewModel.
        /// SettingsViewModel treats an empty AuthAccessToken as logged out, so clearing it is
        /// enough for that page's check.
        /// </summary>
        async Task ExecuteLogout()
        {
            _settingsService.AuthIdentityToken = string.Empty;
            _settingsService.AuthAccessToken = string.Empty;
            _settingsService.AuthRefreshToken = string.Empty;
            _settingsService.AuthUserName = string.Empty;
            await NavigationService.RemoveBackStackAsync();
            await NavigationService.NavigateToAsync<HomeViewModel>();
        }

        #endregion
    }
}
