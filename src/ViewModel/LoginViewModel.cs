using System.Windows.Input;
using Xamarin.Forms;

namespace TrashAnalyzer.ViewModel
{
    /// <summary>
    /// This view model backs the sign-in screen with bindable credentials and a command.
    /// </summary>
    public class LoginViewModel
    {
        Services.ApiServices apiServices;

        public string Username { get; set; }
        public string Password { get; set; }

        public ICommand LoginCommand
        {
            get
            {
                // The LoginResponseModel returned by LoginAsync is discarded, so this command
                // reports neither the outcome nor a token.
                return new Command(async () =>
                {
                    await apiServices.LoginAsync(Username, Password);
                });
            }
        }

        public LoginViewModel()
        {
            apiServices = new Services.ApiServices();
        }

    }
}
