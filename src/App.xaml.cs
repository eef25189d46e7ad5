/*
 * Picks the app's first page from saved settings: a login session with stored credentials opens
 * the operation chooser, and anything else opens the login page, both in the same dark-barred
 * navigation page.
 */
using System;
using TrashAnalyzer.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrashAnalyzer
{
    public partial class App : Application
    {
        /// <summary>
        /// These are static, so one set of session values is shared by every page.
        /// </summary>
        public static Boolean IsUserLoggedIn { get; set; }
        public static String AcessToken { get; set; }
        public static String Username { get; set; }
        public static String Password { get; set; }
        public static Boolean IsUserSignedIn { get; set; }

        public App()
        {
            InitializeComponent();
            // One failed check is enough to force a fresh login; a stored id with an empty
            // password still opens the login page.
            if (!Settings.IsLogedIn || !Settings.IsAuthorized || Settings.Id == "" || Settings.Pass == "")
            {
                MainPage = new NavigationPage(new LoginPage())
                {
                    BackgroundColor = Color.White,
                    BarBackgroundColor = Color.FromHex("282828"),
                    BarTextColor = Color.White,
                };
            }
            else
            {
                MainPage = new NavigationPage(new ChoseOperationPage())
                {
                    BackgroundColor = Color.White,
                    BarBackgroundColor = Color.FromHex("282828"),
                    BarTextColor = Color.White,
                };
            }
        }

        /// <summary>
        /// These lifecycle hooks are empty, so nothing happens on start, sleep or resume.
        /// </summary>
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
