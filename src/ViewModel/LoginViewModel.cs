/*
 * Binds the username and password from the login view and exposes a command that sends them
 * through one ApiServices instance created in the constructor.
 */
using System.Windows.Input;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Model;
using Xamarin.Forms;

namespace TrashAnalyzer.ViewModel
{
    public class LoginViewModel
    {
        Services.ApiServices apiServices;

        public string Username { get; set; }
        public string Password { get; set; }
        public LoginResponseModel LoginResponse { get; private set; }

        public ICommand LoginCommand
        {
            get
            {
                // The outcome is kept in LoginResponse, and a successful login stores the token for
                // the later calls.
                return new Command(async () =>
                {
                    // Each getter call builds a new Command. A failed login leaves
                    // Settings.AccessToken as it was, so any earlier token stays in place.
                    LoginResponse = await apiServices.LoginAsync(Username, Password);
                    if (LoginResponse.IsSuccess)
                    {
                        Settings.AccessToken = LoginResponse.AccessToken;
                    }
                });
            }
        }

        public LoginViewModel()
        {
            apiServices = new Services.ApiServices();
        }

    }
}
