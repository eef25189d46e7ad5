/*
 * Drives the sign-in and sign-up screens as a user would, checking the page shown on start, what
 * the server issued and what Settings keep. Each test has a fresh home and a unique Email, so no
 * login or account exists until the test makes one.
 */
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
            // With an empty home no login is stored, so the first start must open the sign-in
            // page.
            Start();
            Shown<LoginPage>();

            // All four together count as a stored login; the second Start builds a new App that
            // reads them.
            Settings.Id = Email;
            Settings.Pass = Password;
            Settings.IsLogedIn = true;
            Settings.IsAuthorized = true;
            Start();
            // The page shown is the chooser's selected tab, so the chooser is its parent.
            Assert.IsType<ChoseOperationPage>(Platform.Shown.Parent);
        }

        [Theory]
        [InlineData("Id")]
        [InlineData("Pass")]
        [InlineData("IsLogedIn")]
        [InlineData("IsAuthorized")]
        public void StartShowsSignInWhenAnyPartOfTheLoginIsMissing(string missing)
        {
            // Exactly one part is blank or false per case, and that alone must send the user back
            // to sign-in.
            Settings.Id = missing == "Id" ? "" : Email;
            Settings.Pass = missing == "Pass" ? "" : Password;
            Settings.IsLogedIn = missing != "IsLogedIn";
            Settings.IsAuthorized = missing != "IsAuthorized";
            Start();
            Shown<LoginPage>();
        }

        [Fact]
        public void LogInPutsTheChooserOnTopAndStoresTheSession()
        {
            var chooser = LogIn();

            var navigation = (NavigationPage)Application.Current.MainPage;
            // The chooser is the only page on the stack, so sign-in is not left beneath it.
            Assert.Same(chooser, navigation.Navigation.NavigationStack.Single());
            // The server maps each token it issued to its user, so this ties the stored
            // AccessToken to this account.
            Assert.Equal(Email, Server.Tokens[Settings.AccessToken]);
            Assert.Equal((Email, Password), (Settings.Id, Settings.Pass));
            Assert.True(Settings.IsLogedIn && Settings.IsAuthorized);
        }

        [Fact]
        public void LogInRefusesAWrongPasswordAndSendsNothingForAnEmptyField()
        {
            Register();
            Start();
            var login = Shown<LoginPage>();
            // Only the email is filled, so the app refuses locally and the server issues no token
            // for this user.
            Type(Named<Entry>(login, "emailEntry"), Email);
            Click(Named<Button>(login, "loginButton"));
            Assert.Equal("Login failed! Enter your Email and Password.", Named<Label>(login, "alert").Text);
            Assert.DoesNotContain(Email, Server.Tokens.Values);

            // The email stays typed; a wrong password now reaches the server, and the app stays on
            // sign-in without marking the user logged in.
            Type(Named<Entry>(login, "passwordEntry"), "Wrong1!");
            Click(Named<Button>(login, "loginButton"));
            Assert.Equal("Login failed! Check your Email and Password.", Named<Label>(login, "alert").Text);
            Assert.Same(login, Platform.Shown);
            Assert.False(Settings.IsLogedIn);
        }

        [Fact]
        public void SignUpFromTheSignInScreenCreatesTheAccountAndFillsTheSignIn()
        {
            Start();
            Click(Named<Button>(Shown<LoginPage>(), "signUpButton"));
            var signUp = Shown<SignUpPage>();
            Type(Named<Entry>(signUp, "emailEntry"), Email);
            Type(Named<Entry>(signUp, "passwordEntry"), Password);
            Type(Named<Entry>(signUp, "confirmPasswordEntry"), Password);
            Click(Named<Button>(signUp, "signUpButton"));
            Assert.Equal("Sign Up sucessfully!", Named<Label>(signUp, "alert").Text);
            Assert.Equal(Password, Server.Passwords[Email]);

            // Back from sign-up returns to sign-in, which must show the new credentials already
            // filled in.
            Platform.Back();
            var login = Shown<LoginPage>();
            Assert.Equal(Email, Named<Entry>(login, "emailEntry").Text);
            Assert.Equal(Password, Named<Entry>(login, "passwordEntry").Text);
        }

        [Fact]
        public void SignUpRefusesMismatchedPasswordsLocallyAndATakenEmailOnTheServer()
        {
            Start();
            Click(Named<Button>(Shown<LoginPage>(), "signUpButton"));
            var signUp = Shown<SignUpPage>();
            void SignUp(string confirmPassword)
            {
                Type(Named<Entry>(signUp, "emailEntry"), Email);
                Type(Named<Entry>(signUp, "passwordEntry"), Password);
                Type(Named<Entry>(signUp, "confirmPasswordEntry"), confirmPassword);
                Click(Named<Button>(signUp, "signUpButton"));
            }

            // A confirmation that differs from the password fails before any request, so the
            // server holds no account for the email.
            SignUp("Other1!");
            Assert.StartsWith("Sign Up failed! Check your Email or Password.", Named<Label>(signUp, "alert").Text);
            Assert.False(Server.Passwords.ContainsKey(Email));

            // With the email already taken, matching passwords now fail on the server; only the
            // start of each alert is checked.
            Register();
            SignUp(Password);
            Assert.StartsWith("Sign Up failed! Check your Email and Password or retry later.", Named<Label>(signUp, "alert").Text);
        }

        [Fact]
        public void LogOutFromTheSavedTabReturnsToTheSignInScreenForGood()
        {
            var chooser = LogIn();
            chooser.CurrentPage = chooser.Children[1];
            Activate(chooser.Children[1].ToolbarItems.Single());

            Shown<LoginPage>();
            Assert.Single(Application.Current.MainPage.Navigation.NavigationStack);
            Assert.False(Settings.IsLogedIn);
            // A restart after logging out must still open sign-in, so the cleared login was
            // stored.
            Start();
            Shown<LoginPage>();
        }
    }
}
