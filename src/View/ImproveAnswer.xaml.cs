/*
 * Lets the user correct a result with a measured trash level. The parsed value is written straight
 * into the two results-page labels given to the constructor, Settings is flagged as edited, the
 * value is sent to the API, and then the popup closes. Text that does not parse keeps the popup
 * open with a hint.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrashAnalyzer.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImproveAnswer : PopupPage
    {
        private ApiServices apiServices = new ApiServices();
        private Label cottonCategoryValue;
        private Label cottonCategoryPercent;

        /// <summary>
        /// Takes the results page's header labels, which show the corrected grade and level.
        /// </summary>
        public ImproveAnswer(Label cottonCategoryValue, Label cottonCategoryPercent)
        {
            InitializeComponent();
            this.cottonCategoryValue = cottonCategoryValue;
            this.cottonCategoryPercent = cottonCategoryPercent;
        }

        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            // Parsing follows the device culture, so the decimal separator that is accepted
            // depends on the phone's settings.
            if (!float.TryParse(trashLevelEntry.Text, out float trashLevel))
            {
                messageLabel.Text = "Enter the measured trash level in %.";
                return;
            }
            // The same bands as the results page shows for each grade.
            cottonCategoryValue.Text = trashLevel < 1.5 ? "A" : trashLevel < 3.0 ? "B" : trashLevel < 4.5 ? "C" : "D";
            cottonCategoryPercent.Text = trashLevel + "%";
            Settings.AnalysisEdited = true;
            // The labels and the flag change before this call, so they stay changed if it throws,
            // and the popup then remains open.
            await apiServices.ImproveAnswerAsync(trashLevel);
            await PopupNavigation.Instance.PopAsync();
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
