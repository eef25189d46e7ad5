/*
 * Shows the result of a cotton trash analysis and lets the user save it. The overall category
 * letter is turned into a trash-level range and a color for the header, and each entry of
 * imageCategories adds a row with its stored photo and its own category. The edit button opens a
 * popup that is handed the two header labels. When Settings.AnalysisEdited is set, the save
 * handler reads the letter and range back from those labels instead of using the computed ones.
 * Saving appends the stamped model to a JSON list held in Settings.AnalyseResults and disables the
 * button. Leaving the page while that button is still enabled deletes the image files named at
 * construction.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using TrashAnalyzer.Model;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using TrashAnalyzer.Helpers;
using System.IO;
using Plugin.ImageEdit;
using Plugin.ImageEdit.Abstractions;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Net.Http;
using TrashAnalyzer.Services;

namespace TrashAnalyzer.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalysisResults : ContentPage
    {
        private EditImagesServices editImages = new EditImagesServices();
        /// <summary>
        /// Holds the file names (Item1 of each tuple) that OnBackButtonPressed deletes when the
        /// results were never saved. The constructor later clears the caller's list, so the names
        /// must be kept here.
        /// </summary>
        private List<string> AnalysedImages = new List<string>();

        /// <summary>
        /// inicializalja kategoriju, vrednosti i stilove
        /// </summary>
        /// <param name="analysedImages">lista slika</param>
        /// <param name="cottonCategoryModel">podaci o kategoriji</param>
        /// <param name="containerName">naziv kontejnera</param>
        public AnalysisResults(List<Tuple<string, StreamContent, Frame, MediaFile>> analysedImages, CottonCategoryModel cottonCategoryModel, string containerName)
        {
            InitializeComponent();

            // Only the file name part of each tuple is kept; the stream, frame and media file
            // parts are not read in this class.
            foreach (Tuple<string, StreamContent, Frame, MediaFile> item in analysedImages)
            {
                AnalysedImages.Add(item.Item1);
            }

            // Any exception while building the page is caught by the empty catch at the end. The
            // page then keeps whatever rows and handlers were added before the failure.
            try
            {
                var cottonCategoryPercentValue = string.Empty;
                var imageValuePercent = string.Empty;
                Color color = Color.Green;
                // Maps the overall letter to a range string and a color. For example, "B" gives
                // "1.5% - 3.0%" in yellow and "D" gives ">4.5% " in red. Any other value,
                // including null, falls to default, which leaves the range empty and turns the
                // color black.
                switch (cottonCategoryModel.wholeCategory)
                {
                    case "A":
                        cottonCategoryPercentValue = "0% - 1.5%";
                        color = Color.GreenYellow;
                        break;
                    case "B":
                        cottonCategoryPercentValue = "1.5% - 3.0%";
                        color = Color.Yellow;
                        break;
                    case "C":
                        cottonCategoryPercentValue = "3.0% - 4.5%";
                        color = Color.Orange;
                        break;
                    case "D":
                        cottonCategoryPercentValue = ">4.5% ";
                        color = Color.FromHex("C30E1A");
                        break;
                    default:
                        color = Color.Black;
                        break;
                }
                headerGrid.BackgroundColor = Color.FromHex("9b9b9b");

                // The header is a 2x2 grid with rows of 150 and 50 units and two equal star
                // columns. The title and the edit button sit on the left, and the big letter sits
                // over its range on the right.
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(150) });
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // A single 50-unit row with "Image" and "Category" headings. Its two equal columns
                // line up with the two columns of every per-image grid below.
                headerGrid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                headerGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                headerGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                headerGrid2.RowSpacing = 0;

                Label cottonCategoryLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("282828"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = "Cotton Category",
                    Margin = new Thickness(0),
                };

                ImageButton imgBtn = new ImageButton
                {
                    Source = "editbutton.png",
                    BackgroundColor = Color.FromHex("9b9b9b"),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                };

                // This label and cottonCategoryPercent are the link between the popup and saving.
                // Both are given to ImproveAnswer, and the save handler reads their Text when
                // Settings.AnalysisEdited is true.
                Label cottonCategoryValue = new Label
                {
                    FontSize = 80,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = color,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = cottonCategoryModel.wholeCategory
                };
                Label cottonCategoryPercent = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("282828"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Start,
                    Text = cottonCategoryPercentValue,
                };

                Label imageName = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    Text = "Image",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("282828"),
                };
                Label categoryName = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    Text = "Category",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("282828"),
                };

                imgBtn.Clicked += (sender, args) =>
                {
                    // The push is not awaited, so the handler returns at once and the popup
                    // appears asynchronously.
                    PopupNavigation.Instance.PushAsync(new ImproveAnswer(cottonCategoryValue, cottonCategoryPercent));
                };

                // All three branches stamp the model the same way and differ only in which list it
                // joins. It is added to the stored list when Settings.AnalyseResults is non-empty
                // and parses, and to a fresh one-item list otherwise. If parsing throws, or yields
                // null so that Add throws, the catch overwrites the stored history with just this
                // entry.
                saveLoaclButton.Clicked += (sender, args) =>
                {
                    if (Settings.AnalyseResults != "")
                    {
                        try
                        {
                            var savedResults = JsonConvert.DeserializeObject<List<CottonCategoryModel>>(Settings.AnalyseResults);
                            cottonCategoryModel.user = Settings.Id;
                            // DateTime.Now.ToString() stores local time formatted with the current
                            // culture, so the text differs between devices and locales.
                            cottonCategoryModel.Date = DateTime.Now.ToString();
                            cottonCategoryModel.ContainerName = containerName;                            
                            // When edited, both the letter and TrashLevel come from the header
                            // labels. When not edited, only TrashLevel is set, to the range
                            // computed in the constructor, and wholeCategory keeps the value the
                            // model arrived with.
                            if (Settings.AnalysisEdited)
                            {
                                cottonCategoryModel.wholeCategory = cottonCategoryValue.Text;
                                cottonCategoryModel.TrashLevel = cottonCategoryPercent.Text;
                            }
                            else
                            {
                                cottonCategoryModel.TrashLevel = cottonCategoryPercentValue;
                            }
                            savedResults.Add(cottonCategoryModel);
                            Settings.AnalyseResults = JsonConvert.SerializeObject(savedResults);
                        }
                        catch (Exception)
                        {
                            var newResults = new List<CottonCategoryModel>();
                            cottonCategoryModel.user = Settings.Id;
                            cottonCategoryModel.Date = DateTime.Now.ToString();
                            cottonCategoryModel.ContainerName = containerName; 

                            if (Settings.AnalysisEdited)
                            {
                                cottonCategoryModel.wholeCategory = cottonCategoryValue.Text;
                                cottonCategoryModel.TrashLevel = cottonCategoryPercent.Text;
                            }
                            else
                            {
                                cottonCategoryModel.TrashLevel = cottonCategoryPercentValue;
                            }

                            newResults.Add(cottonCategoryModel);
                            Settings.AnalyseResults = JsonConvert.SerializeObject(newResults);
                        }
                    }
                    else
                    {
                        var newResults = new List<CottonCategoryModel>();
                        cottonCategoryModel.user = Settings.Id;
                        cottonCategoryModel.Date = DateTime.Now.ToString();
                        cottonCategoryModel.ContainerName = containerName;

                        if (Settings.AnalysisEdited)
                        {
                            cottonCategoryModel.wholeCategory = cottonCategoryValue.Text;
                            cottonCategoryModel.TrashLevel = cottonCategoryPercent.Text;
                        }
                        else
                        {
                            cottonCategoryModel.TrashLevel = cottonCategoryPercentValue;
                        }

                        newResults.Add(cottonCategoryModel);
                        Settings.AnalyseResults = JsonConvert.SerializeObject(newResults);
                    }
                    // Disabling the button stops the same model from being appended twice. It also
                    // tells OnBackButtonPressed that the image files are now referenced by a saved
                    // result and must be kept.
                    saveLoaclButton.Text = "Saved!";
                    saveLoaclButton.IsEnabled = false;
                };

                // Grid.Children.Add takes the column before the row. So (imgBtn, 0, 1) puts the
                // button in column 0, row 1, under the title.
                headerGrid.Children.Add(cottonCategoryLabel, 0, 0);
                headerGrid.Children.Add(imgBtn, 0, 1);
                headerGrid.Children.Add(cottonCategoryValue, 1, 0);
                headerGrid.Children.Add(cottonCategoryPercent, 1, 1);

                headerGrid2.Children.Add(imageName, 0, 0);
                headerGrid2.Children.Add(categoryName, 1, 0);

                // Builds one grid per image category and stacks them in analysisStack in list
                // order. An empty list leaves only the headers.
                foreach (ImageCategoryModel image in cottonCategoryModel.imageCategories)
                {
                    var path = string.Empty;
                    // UWP resolves the stored name against LocalApplicationData and every other
                    // platform against MyDocuments. OnBackButtonPressed makes the same choice, so
                    // it deletes the same files that are displayed here.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.UWP:
                            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), image.image);
                            break;
                        default:
                            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), image.image);
                            break;
                    }

                    // Each image row is a 70 plus 30 unit grid with two equal columns. The picture
                    // spans both rows on the left, while the letter sits bottom-aligned in row 0
                    // and its range top-aligned in row 1, so the two read as one block.
                    Grid grid = new Grid();
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    try
                    {
                        // The file is read fully up front, and the stream factory wraps the same
                        // byte array in a new MemoryStream each time the image source asks for
                        // one. Any read failure falls to the catch, which shows the file name in
                        // red instead.
                        var bytes = File.ReadAllBytes(path);
                        Image catImg = new Image
                        {
                            Source = ImageSource.FromStream(() => new MemoryStream(bytes))
                        };

                        grid.Children.Add(catImg, 0, 0);
                        Grid.SetRowSpan(catImg, 2);
                    }
                    catch (Exception) 
                    {
                        Label cantGetImage = new Label
                        {
                            FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Color.FromHex("C30E1A"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            Text = image.image
                        };
                        grid.Children.Add(cantGetImage, 0, 0);
                        Grid.SetRowSpan(cantGetImage, 2);
                    }

                    // imageValuePercent and color are shared across loop iterations, so default
                    // must reset both. Without that, an unknown letter would show the previous
                    // image's range. Reusing color does not change the header, whose label already
                    // holds its own value.
                    switch (image.cottonCategory)
                    {
                        case "A":
                            imageValuePercent = "0% - 1.5%";
                            color = Color.GreenYellow;
                            break;
                        case "B":
                            imageValuePercent = "1.5% - 3.0%";
                            color = Color.Yellow;
                            break;
                        case "C":
                            imageValuePercent = "3.0% - 4.5%";
                            color = Color.Orange;
                            break;
                        case "D":
                            imageValuePercent = ">4.5% ";
                            color = Color.FromHex("C30E1A");
                            break;
                        default:
                            imageValuePercent = string.Empty;
                            color = Color.Black;
                            break;
                    }

                    Label imgResNorm = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromHex("282828"),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Start,
                        Text = imageValuePercent,
                    };

                    Label imgRes = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = color,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.End,
                        Text = image.cottonCategory,
                    };

                    grid.Children.Add(imgRes, 1, 0);
                    grid.Children.Add(imgResNorm, 1, 1);

                    analysisStack.Children.Add(grid);

                    // Empties the list the caller passed in on each pass. The file names needed
                    // later were already copied into AnalysedImages.
                    analysedImages.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// povratak na glavni ekran sa brisanjem nemapiranih slika
        /// </summary>
        /// <returns>prethodni ekran</returns>
        protected override bool OnBackButtonPressed()
        {
            // An enabled save button means nothing was saved, so every image file from this
            // analysis is deleted. File.Delete does not throw when a file is already missing.
            if (saveLoaclButton.IsEnabled)
            {
                foreach (var item in AnalysedImages)
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.UWP:
                            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), item));
                            break;
                        default:
                            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), item));
                            break;
                    }
                }
            }

            // Resets the edit flag on every exit, saved or not, so the next results page starts
            // out unedited and its save uses computed values.
            Settings.AnalysisEdited = false;
            return base.OnBackButtonPressed();
        }
    }
}
