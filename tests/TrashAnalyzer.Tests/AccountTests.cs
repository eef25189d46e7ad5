using System.Linq;
using HeadlessPlatform;
using TrashAnalyzer.Helpers;
using Xamarin.Forms;
using Xunit;

namespace TrashAnalyzer.Tests
{
    public class AccountTests : AppSession
    {
        [Fact]
        public void StartShowsSignInUnlessSettingsHoldAnAuthorizedLogin()
        {
            Start();
            Shown<LoginPage>();

            Settings.Id = Email;
            Settings.Pass = Password;
            Settings.IsLogedIn = true;
            Settings.IsAuthorized = true;
            Start();
            Assert.IsType<ChoseOperationPage>(Platform.Shown.Parent);
        }

        [Fact]
        public void LogInPutsTheChooserOnTopAndStoresTheSession()
        {
            var chooser = LogIn();

            var navigation = (NavigationPage)Application.Current.MainPage;
            Assert.Same(chooser, navigation.Navigation.NavigationStack.Single());
            Assert.Equal(Email, Server.Tokens[Settings.AccessToken]);
            Assert.Equal((Email, Password), (Settings.Id, Settings.Pass));
            Assert.True(Settings.IsLogedIn && Settings.IsAuthorized);
        }
    }
}
