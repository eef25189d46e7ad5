// Replacement for the Rg.Plugins.Popup plugin (not served): a popup is a page shown on the running
// app's modal stack.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        static INavigation Navigation => Application.Current.MainPage.Navigation;

        public Task PushAsync(PopupPage page) => Navigation.PushModalAsync(page);

        public Task PopAsync() => Navigation.PopModalAsync();
    }
}
