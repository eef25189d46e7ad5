/*
 * A tabbed page gathers the cotton details (supplier, country, cotton type, year and lot) needed
 * before taking pictures, and lists previously saved analyses. Each search bar filters its own
 * suggestion source as the user types, writes a lowercase, space-free value into the shared cotton
 * model and re-checks AreAllFieldsFilled to enable or disable the collect-pictures button.
 * Supplier and cotton type suggestions come from the server on each OnAppearing, while countries
 * are built once from installed cultures in the constructor. Focusing any input hides the other
 * suggestion lists, so only one dropdown shows at a time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Model;
using TrashAnalyzer.Services;
using TrashAnalyzer.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrashAnalyzer
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChoseOperationPage : TabbedPage
	{
		/// <summary>
		/// Used to fetch suggestion lists when the page appears and to send the supplier and cotton
		/// type back on collect.
		/// </summary>
		ApiServices apiServices = new ApiServices();
        CheckServices checkServices = new CheckServices();
        /// <summary>
        /// Accumulates the normalized value of every input; its AreAllFieldsFilled result gates the
        /// collect-pictures button, and its values feed CottonMessage and the image name.
        /// </summary>
        CottonDetailsModel cotton = new CottonDetailsModel();
        /// <summary>
        /// Left as an empty list if GetCountryList throws in the constructor, so country
        /// suggestions then show nothing.
        /// </summary>
        List<string> CountryList = new List<string>();
        /// <summary>
        /// Replaced by the server's model each time the page appears; the Focused handlers check
        /// its lists for null before showing them.
        /// </summary>
        CottonFieldsGetModel cottonFieldsGetModel = new CottonFieldsGetModel();

        public ChoseOperationPage()
		{
			InitializeComponent ();
			BarBackgroundColor = Color.FromHex("282828");
			BarTextColor = Color.White;
			// Starts disabled because no field has been filled yet; every input handler
			// re-evaluates it.
			collectPictures.IsEnabled = false;
			int StartYear = DateTime.Now.Year - 20;

			// Lists years newest first, 20 in total: if the current year is Y, StartYear is Y-20
			// and the entries run from Y down to Y-19.
			for (var Year = DateTime.Now.Year; Year > StartYear; Year--)
			{
                annoPicker.Items.Add(Year.ToString());
			}
			// Any failure building the country list is swallowed, leaving CountryList empty.
			try
			{
				CountryList = GetCountryList();

			}
			catch (Exception)
			{
				
			}
		}
		/// <summary>
		/// Runs each time the page is shown, so suggestions refresh after returning from later
		/// pages. On failure the previous model is kept and the user is asked to log in again; the
		/// alert is awaited before base.OnAppearing runs.
		/// </summary>
		protected async override void OnAppearing()
		{

            try
            {
                cottonFieldsGetModel = await apiServices.GetCottonFields(Settings.Id);
            }
            catch (Exception e)
            {

                await DisplayAlert("Information", "Internet problem! \n " + e.Message + "\n Please re-login!", "Ok");
               
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Inserts a new LoginPage beneath this page and then pops, so the navigation stack ends at
        /// the login page instead of returning here.
        /// </summary>
        async void OnLogoutButtonClicked(object sender, EventArgs e)
		{
            Settings.IsLogedIn = false;
            Navigation.InsertPageBefore(new LoginPage(), this);
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Filters suppliers by case-insensitive substring. Unlike the Focused handler, height is
        /// not capped: 7 matches give 315. If Suppliers or the text is null the exception is
        /// swallowed and the model update below is skipped.
        /// </summary>
        void SupplierSearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
            try
            {
                string keyword = supplierSearchBar.Text;
                var FilteredSuppliers = from name in cottonFieldsGetModel.Suppliers where name.ToLower().Contains(keyword.ToLower()) select name;

                supplierListView.HeightRequest = FilteredSuppliers.Count() * 45;
                supplierListView.IsVisible = true;
                supplierListView.ItemsSource = FilteredSuppliers;

                // Stores the typed text rather than a chosen item, normalized: "Green Farm"
                // becomes "greenfarm".
                cotton.Supplier = supplierSearchBar.Text.ToLower().Replace(" ", string.Empty);

                collectPictures.IsEnabled = cotton.AreAllFieldsFilled();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the full supplier list at 45 per row up to five rows: 3 suppliers give 135, while
        /// 8 are capped at 225.
        /// </summary>
        void SupplierSearchBar_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                if (cottonFieldsGetModel.Suppliers != null)
                {
                    var names = cottonFieldsGetModel.Suppliers;
                    if (names.Count() < 5)
                    {
                        supplierListView.HeightRequest = names.Count() * 45;
                    }
                    else
                    {
                        supplierListView.HeightRequest = 225;
                    }

                    supplierListView.IsVisible = true;
                    supplierListView.ItemsSource = names;

                    collectPictures.IsEnabled = cotton.AreAllFieldsFilled();

                    cottonTypeListView.IsVisible = false;
                    countryListView.IsVisible = false;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Setting the search bar text fires TextChanged, which refilters, reopens the list and
        /// updates the model; hiding the list afterwards is what closes it again.
        /// </summary>
        void SupplierListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var selectedItem = (sender as ListView).SelectedItem;
                if (selectedItem != null)
                {
                    supplierSearchBar.Text = selectedItem.ToString();
                }
                supplierListView.IsVisible = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Suggestions refresh only once at least two characters are typed; below that the list
        /// keeps its previous state, but the model is still updated.
        /// </summary>
        void CountrySearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string keyword = countrySearchBar.Text;
                var FilteredCountries = from name in CountryList where name.ToLower().Contains(keyword.ToLower()) select name;
                
                if(keyword.Length >= 2)
                {
                    countryListView.HeightRequest = FilteredCountries.Count() * 45;
                    countryListView.IsVisible = true;
                    countryListView.ItemsSource = FilteredCountries;
                }

                cotton.Country = countrySearchBar.Text.ToLower().Replace(" ", string.Empty);
                collectPictures.IsEnabled = cotton.AreAllFieldsFilled();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Countries always get the fixed 225 height, whatever their count.
        /// </summary>
        void CountrySearchBar_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                if (CountryList != null)
                {
                    var countries = CountryList;

                    countryListView.HeightRequest = 225;
                    countryListView.IsVisible = true;
                    countryListView.ItemsSource = countries;

                    collectPictures.IsEnabled = cotton.AreAllFieldsFilled();

                    cottonTypeListView.IsVisible = false;
                    supplierListView.IsVisible = false;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// As with suppliers, the text assignment triggers CountrySearchBar_TextChanged before the
        /// list is hidden here.
        /// </summary>
        void CountryListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var selectedItem = (sender as ListView).SelectedItem;
                if (selectedItem != null)
                {
                    countrySearchBar.Text = selectedItem.ToString();

                }
                countryListView.IsVisible = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Collects the English region names of specific cultures, deduplicated and sorted
        /// alphabetically.
        /// </summary>
        public static List<string> GetCountryList()
        {
            List<string> CountryNames = new List<string>();
            foreach (CultureInfo CInfo in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures))
            {
                // RegionInfo cannot be built from the invariant culture, and neutral cultures have
                // no region either, so both are skipped.
                if (CInfo.LCID != CultureInfo.InvariantCulture.LCID && !CInfo.IsNeutralCulture)
                {
                    RegionInfo R = new RegionInfo(CInfo.Name);
                    // Several cultures can share one region, such as different languages of the
                    // same country, so each name is added once.
                    if (!(CountryNames.Contains(R.EnglishName)))
                    {
                        CountryNames.Add(R.EnglishName);
                    }
                }
            }
            CountryNames.Sort();
            return CountryNames;
        }

        /// <summary>
        /// Same filtering as suppliers, over the server's cotton types; a null list or text is
        /// swallowed.
        /// </summary>
        void CottonTypeSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string keyword = cottonTypeSearchBar.Text;
                var FilteredCottonTypes = from name in cottonFieldsGetModel.CottonTypes where name.ToLower().Contains(keyword.ToLower()) select name;

                cottonTypeListView.HeightRequest = FilteredCottonTypes.Count() * 45;
                cottonTypeListView.IsVisible = true;
                cottonTypeListView.ItemsSource = FilteredCottonTypes;

                cotton.CottonType = cottonTypeSearchBar.Text.ToLower().Replace(" ", string.Empty);

                collectPictures.IsEnabled = cotton.AreAllFieldsFilled();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same sizing rule as suppliers: below five types, 45 per row, otherwise 225.
        /// </summary>
        void CottonTypeSearchBar_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                if (cottonFieldsGetModel.CottonTypes != null)
                {
                    var cottontypes = cottonFieldsGetModel.CottonTypes;
                    if (cottontypes.Count() < 5)
                    {
                        cottonTypeListView.HeightRequest = cottontypes.Count() * 45;
                    }
                    else
                    {
                        cottonTypeListView.HeightRequest = 225;
                    }

                    cottonTypeListView.IsVisible = true;
                    cottonTypeListView.ItemsSource = cottontypes;

                    collectPictures.IsEnabled = cotton.AreAllFieldsFilled();

                    supplierListView.IsVisible = false;
                    countryListView.IsVisible = false;
                }
            }
            catch (Exception)
            {


              
            }
        }

        /// <summary>
        /// The text assignment runs CottonTypeSearchBar_TextChanged, which reopens the list, so
        /// hiding it must come after.
        /// </summary>
        void CottonTypeListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var selectedItem = (sender as ListView).SelectedItem;
                if (selectedItem != null)
                {
                    cottonTypeSearchBar.Text = selectedItem.ToString();
                }
                cottonTypeListView.IsVisible = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// An index of -1 means nothing is selected, and the model then keeps its previous year.
        /// </summary>
        void Anno_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Picker picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            if (selectedIndex != -1)
            {
                // The year is stored as text and later turned into a number with int.Parse when
                // pictures are collected.
                cotton.Year = picker.Items[selectedIndex].ToLower().Replace(" ", string.Empty);

                collectPictures.IsEnabled = cotton.AreAllFieldsFilled();
            }
        }

        void AnnoPicker_Focused(object sender, FocusEventArgs e)
        {
            supplierListView.IsVisible = false;
            countryListView.IsVisible = false;
            cottonTypeListView.IsVisible = false;
        }


        /// <summary>
        /// Lot has no suggestion list; its value is only normalized into the model.
        /// </summary>
        void LottoEntry_TextChanged(object sender, TextChangedEventArgs e)
        {

            cotton.Lot = lottoEntry.Text.ToLower().Replace(" ", string.Empty);

            collectPictures.IsEnabled = cotton.AreAllFieldsFilled();
        }

        void LottoEntry_Focused(object sender, FocusEventArgs e)
        {
            supplierListView.IsVisible = false;
            countryListView.IsVisible = false;
            cottonTypeListView.IsVisible = false;
        }

        
        /// <summary>
        /// Reachable only while the button is enabled, i.e. AreAllFieldsFilled was true after the
        /// last input change.
        /// </summary>
        async void OnCollectPicturesButtonClicked(object sender, EventArgs e)
		{

            // Receives the normalized model values plus a UTC timestamp, while the server call
            // below gets the raw search bar texts with their original spelling.
            CottonMessage.InsertCottonDetails(Settings.Id, cotton.Supplier, cotton.Country, cotton.CottonType, int.Parse(cotton.Year), cotton.Lot, SQLTimeStamp.CreateSQLTimeStamp(DateTime.UtcNow));
            Trace.WriteLine(new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, DateTime.UtcNow.Second));
            // A failed save only raises an alert; navigation to the picture page still proceeds.
            if (!await apiServices.InsertCottonFields(Settings.Id, supplierSearchBar.Text, cottonTypeSearchBar.Text))
            {
                await DisplayAlert("Information", "The supplier and cotton type were not saved!", "OK");
            }
            // The picture page receives the name produced by cotton.CreateImageName.
            await Navigation.PushAsync(new TakePicture(cotton.CreateImageName()));
        }

    

        /// <summary>
        /// Rebuilds the saved-analysis buttons every time the tab appears; clearing first keeps
        /// buttons from piling up. Settings.AnalyseResults holds a JSON list of
        /// CottonCategoryModel, and an empty string means nothing is saved.
        /// </summary>
        void SavedAnalysis_Appearing(object sender, System.EventArgs e)
        {
            savedAnalysisStack.Children.Clear();
            if (Settings.AnalyseResults != "")
            {
                var analyzesList = JsonConvert.DeserializeObject<List<CottonCategoryModel>>(Settings.AnalyseResults);
                foreach (CottonCategoryModel analyz in analyzesList)
                {
                    // StyleId joins container name and date with no separator, and that key is
                    // what ResultPage receives.
                    var btn = new Button
                    {
                        Text = analyz.ContainerName + "\n" + analyz.Date,
                        StyleId = analyz.ContainerName + analyz.Date
                    };
                    btn.Clicked += OnDynamicBtnClicked;
                    savedAnalysisStack.Children.Add(btn);
                }

            }
            else
            {
                // Not awaited, since this handler is synchronous.
                DisplayAlert("Information", "There are no saved analyzes!!!", "OK");
            }

        }

        /// <summary>
        /// Opens the result page for the key stored in the clicked button's StyleId.
        /// </summary>
        void OnDynamicBtnClicked(object sender, EventArgs e)
        {
            var StyleId = (sender as Button).StyleId;
            Navigation.PushAsync(new ResultPage(StyleId));
        }
    }
}
