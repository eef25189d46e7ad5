/*
 * Drives a sign-up form: CheckServices checks the fields locally, then ApiServices.RegisterAsync
 * sends them, and the outcome appears either in the alert label or, if the call throws, in a
 * dialog. Each path ends by hiding the activity indicator and label that the click handler turns
 * on first. On success, the email and password are kept in Settings and App.IsUserSignedIn is set.
 * Completing each entry moves focus to the next one, and completing the last one submits the form
 * when all three fields have text.
 */
using System;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrashAnalyzer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
        /// <summary>
        /// Both service instances belong to this page and are reused for every sign-up attempt.
        /// </summary>
        ApiServices apiServices = new ApiServices();
        CheckServices checkServices = new CheckServices();
        public SignUpPage()
        {
            InitializeComponent();
            alert.TextColor = Xamarin.Forms.Color.FromHex("C30E1A");
        }

        /// <summary>
        /// Every branch below clears both password entries except the exception path, and every
        /// branch hides the busy indicator and label again.
        /// </summary>
        async void SignUpButton_Clicked(object sender, EventArgs e)
        {
            activityIndicator.IsRunning = true;
            activityIndicator.IsVisible = true;
            activityLabel.Text = "Signing in...";
            activityLabel.IsVisible = true;
            // Clearing the previous message first keeps an old success or failure text from
            // staying visible during a new attempt.
            alert.Text = string.Empty;
            if (checkServices.AreDetailsValid(emailEntry.Text, passwordEntry.Text, confirmPasswordEntry.Text))
            {
                try
                {
                    // Reached only when local validation passes, and a false result from the
                    // server is reported with the same password rules as the local failure.
                    if (await apiServices.RegisterAsync(emailEntry.Text, passwordEntry.Text, confirmPasswordEntry.Text))
                    {
                        // The entered email and password are saved before the entries are wiped,
                        // so later code can read them from Settings.
                        Settings.Id = emailEntry.Text;
                        Settings.Pass = passwordEntry.Text;
                        passwordEntry.Text = String.Empty;
                        confirmPasswordEntry.Text = String.Empty;
                        App.IsUserSignedIn = true;
                        activityIndicator.IsRunning = false;
                        activityIndicator.IsVisible = false;
                        activityLabel.IsVisible = false;
                        alert.Text = "Sign Up sucessfully!";
                    }
                    else
                    {
                        passwordEntry.Text = String.Empty;
                        confirmPasswordEntry.Text = String.Empty;
                        activityIndicator.IsRunning = false;
                        activityIndicator.IsVisible = false;
                        activityLabel.IsVisible = false;
                        alert.Text = "Sign Up failed! Check your Email and Password or retry later. \n\n NOTE: \n 1)Your password must contain at least 6 characters. \n 2) Your password must contain at least one uppercase, or capital, letter (ex: A, B, etc.) \n 3) Your password must contain at least one lowercase letter. \n 4) Your password must contain at least one number digit (ex: 0, 1, 2, 3, etc.) \n 5) Your password must contain at least one special character -for example: $, #, @, !,%,^,&,*,(,) ";
                    }
                }
                catch (Exception s)
                {
                    // The entries keep their text on this path, so the user can retry without
                    // retyping.
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                    activityLabel.IsVisible = false;
                    await DisplayAlert("Info", s.Message, "OK");
                }
            }
            else
            {
                passwordEntry.Text = String.Empty;
                confirmPasswordEntry.Text = String.Empty;
                activityIndicator.IsRunning = false;
                activityIndicator.IsVisible = false;
                activityLabel.IsVisible = false;
                alert.Text = "Sign Up failed! Check your Email or Password. \n\n NOTE: \n 1)Your password must contain at least 6 characters. \n 2) Your password must contain at least one uppercase, or capital, letter (ex: A, B, etc.) \n 3) Your password must contain at least one lowercase letter. \n 4) Your password must contain at least one number digit (ex: 0, 1, 2, 3, etc.) \n 5) Your password must contain at least one special character -for example: $, #, @, !,%,^,&,*,(,) ";
            }
        }

        void EmailEntry_Completed(object sender, EventArgs e)
        {
            passwordEntry.Focus();
        }

        void PasswordEntry_Completed(object sender, EventArgs e)
        {
            confirmPasswordEntry.Focus();
        }

        void ConfirmPasswordEntry_Completed(object sender, EventArgs e)
        {
            try
            {
                // Each field must be non-null and non-empty, and otherwise nothing is submitted.
                if (emailEntry.Text != null && passwordEntry.Text != null && confirmPasswordEntry.Text != null && emailEntry.Text.Length != 0 && passwordEntry.Text.Length != 0 && confirmPasswordEntry.Text.Length != 0)
                {
                    // Reuses the button handler, so completing the last entry behaves the same as
                    // tapping the sign-up button.
                    SignUpButton_Clicked(sender, e);
                }

            }
            catch (Exception)
            {

            }
        }
    }
}
