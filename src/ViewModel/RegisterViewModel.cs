/*
 * Runs sign-up through ApiServices with the bound email and both passwords.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Input;
using TrashAnalyzer.Model;
using Xamarin.Forms;

namespace TrashAnalyzer.ViewModel
{
    public class RegisterViewModel
    {
        Services.ApiServices apiServices;

        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        /// <summary>
        /// Static, so the latest outcome is shared by all instances and readable without one. It
        /// stays null until the first registration attempt finishes.
        /// </summary>
        public static string Message { get; set; }
        public ICommand RegisterCommand
        {
            get
            {
                return new Command( async () =>
                {
                    // Every false result from RegisterAsync, whether from a non-2xx status or a
                    // caught exception, gives the same retry message.
                    if (await apiServices.RegisterAsync(Email, Password, ConfirmPassword))
                    {
                        Message = "Sign Up sucessfully";
                    }
                    else
                    {
                       Message = "Retry later";
                    }
                });
            }
        }

        public RegisterViewModel()
        {
           apiServices = new Services.ApiServices();
        }
    }
}
