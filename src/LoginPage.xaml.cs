/*
 * Signs a user in: after a local check of both fields it asks the API for a token, stores the
 * credentials and token both in Settings and in App's static fields, then asks whether the email
 * is authorized, and only then swaps itself for ChoseOperationPage. The credentials are saved
 * before the authorization answer arrives, so they stay stored when that answer is no. A busy
 * indicator covers the attempt, and any exception from the two calls becomes an alert. Pressing
 * Completed on the password field runs the same handler once both fields hold text.
 */
using System;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrashAnalyzer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        ApiServices apiServices = new ApiServices();
        CheckServices checkServices = new CheckServices();
        public LoginPage()
        {
            InitializeComponent();
            alert.TextColor = Xamarin.Forms.Color.FromHex("C30E1A");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // After a successful sign-up, SignUpPage has stored the new account's credentials.
            if (App.IsUserSignedIn)
            {
                emailEntry.Text = Settings.Id;
                passwordEntry.Text = Settings.Pass;
            }
        }

        async void LoginButton_Clicked(object sender, EventArgs e)
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            activityLabel.Text = "Logging in...";
            activityLabel.IsVisible = true;
            // Clears the message of an earlier attempt so that it does not linger beside the new
            // outcome.
            alert.Text = string.Empty;
            if (checkServices.AreDetailsValid(emailEntry.Text, passwordEntry.Text))
            {
                try
                {
                    var loginResponse = await apiServices.LoginAsync(emailEntry.Text, passwordEntry.Text);
                    if (loginResponse.IsSuccess)
                    {
                        Settings.AccessToken = loginResponse.AccessToken;
                        Settings.Id = emailEntry.Text;
                        Settings.Pass = passwordEntry.Text;
                        Settings.IsLogedIn = true;
                        App.IsUserLoggedIn = true;
                        App.AcessToken = loginResponse.AccessToken;
                        App.Username = emailEntry.Text;
                        App.Password = passwordEntry.Text;
                        // Only a reply equal to the exact string "true" counts; any other text,
                        // such as "false" or a quoted value, leaves the user unauthorized and
                        // shows the alert below.
                        Settings.IsAuthorized = (await apiServices.IsAuthorized(emailEntry.Text)) == "true";
                        if (Settings.IsAuthorized)
                        {
                            // The chooser replaces this page, as logging out does the reverse.
                            Navigation.InsertPageBefore(new ChoseOperationPage(), this);
                            // Once the pop finishes, ChoseOperationPage is on top and this page
                            // has left the stack, so back does not return to the login form.
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            alert.Text = "Login failed! You are not authorized to use this app.";
                        }
                    }
                    else
                    {
                        alert.Text = "Login failed! Check your Email and Password.";
                    }
                }
                catch (Exception s)
                {
                    // If IsAuthorized throws, the token and credentials above are already stored
                    // even though the user never leaves this page.
                    await DisplayAlert("Info", s.Message, "OK");
                }
            }
            else
            {
                alert.Text = "Login failed! Enter your Email and Password.";
            }
            // Reached after every branch, including a caught exception, so the indicator never
            // stays spinning after a handled failure.
            activityIndicator.IsRunning = false;
            activityIndicator.IsVisible = false;
            activityLabel.IsVisible = false;
        }

        async void SignUpButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SignUpPage());
        }

        void EmailEntry_Completed(object sender, EventArgs e)
        {
            // Moving focus lets the keyboard's Completed key on the email field carry the user on
            // to the password.
            passwordEntry.Focus();
        }

        void PasswordEntry_Completed(object sender, EventArgs e)
        {
            // With either field empty the Completed key does nothing, so the empty-field message
            // appears only when the login button is tapped.
            if (!string.IsNullOrEmpty(emailEntry.Text) && !string.IsNullOrEmpty(passwordEntry.Text))
            {
                // The handler is async void, so this call returns at its first await and the login
                // continues on its own.
                LoginButton_Clicked(sender, e);
            }
        }
    }
}
