using System;
using System.IO;
using System.Linq;
using HeadlessPlatform;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Model;
using Xamarin.Forms;
using Xunit;

namespace TrashAnalyzer.Tests
{
    public class CollectPicturesTests : AppSession
    {
        [Fact]
        public void CottonDetailsSuggestFromTheServerAndOpenTakePictureOnceAllAreFilled()
        {
            Server.CottonFields.Add(new ApiServer.CottonField(Email, "Green Farm", "Pima"));
            var chooser = LogIn();
            var collect = Named<Button>(chooser, "collectPictures");

            // A lowercase part of the name is enough to match Green Farm; selecting the item
            // copies it into the entry.
            Type(Named<Entry>(chooser, "supplierSearchBar"), "farm");
            var suppliers = Named<ListView>(chooser, "supplierListView");
            Assert.Equal(new[] { "Green Farm" }, suppliers.ItemsSource.Cast<string>());
            suppliers.SelectedItem = "Green Farm";
            Assert.Equal("Green Farm", Named<Entry>(chooser, "supplierSearchBar").Text);
            Type(Named<Entry>(chooser, "countrySearchBar"), "ital");
            Assert.Contains("Italy", Named<ListView>(chooser, "countryListView").ItemsSource.Cast<string>());
            Named<ListView>(chooser, "countryListView").SelectedItem = "Italy";
            Type(Named<Entry>(chooser, "cottonTypeSearchBar"), "Pima");
            var years = Named<Picker>(chooser, "annoPicker").Items;
            // The years start at the current one and go back 19, so index 1 chosen below is last
            // year.
            Assert.Equal(20, years.Count);
            Assert.Equal((DateTime.Now.Year.ToString(), (DateTime.Now.Year - 19).ToString()), (years[0], years[19]));
            Named<Picker>(chooser, "annoPicker").SelectedIndex = 1;
            // With all but the lot filled the button stays disabled; typing the lot enables it.
            Assert.False(collect.IsEnabled);
            Type(Named<Entry>(chooser, "lottoEntry"), "L 42");
            Assert.True(collect.IsEnabled);

            Click(collect);
            Shown<TakePicture>();
            // Built from the form: Green Farm, Italy, Pima, last year and L 42, lowercased without
            // spaces and joined by dashes.
            var name = $"greenfarm-italy-pima-{DateTime.Now.Year - 1}-l42";
            Assert.Equal(name, TakePicture.ImageName);
            Assert.Equal((Email, "greenfarm", DateTime.Now.Year - 1), (CottonMessage.Email, CottonMessage.Supplier, CottonMessage.YearOfHarvest));
            // The seeded row plus one saved by the click, so an existing supplier and type pair is
            // stored again rather than matched.
            Assert.Equal(2, Server.CottonFields.Count(f => f.User == Email && f.Supplier == "Green Farm" && f.CottonType == "Pima"));

            Platform.Back();
            // With no server the save fails, yet the app only informs the user and still opens
            // TakePicture.
            Settings.Host = NoServer;
            Click(collect);
            Assert.Contains("Information: The supplier and cotton type were not saved!", Alerts);
            Shown<TakePicture>();
        }

        [Fact]
        public void FocusingAFieldShowsOnlyItsWholeListAndTheLotHidesThemAll()
        {
            Server.CottonFields.Add(new ApiServer.CottonField(Email, "Green Farm", "Pima"));
            Server.CottonFields.Add(new ApiServer.CottonField(Email, "Sun Farm", "Pima"));
            var chooser = LogIn();
            var lists = new[] { "supplierListView", "countryListView", "cottonTypeListView" }.Select(name => Named<ListView>(chooser, name)).ToArray();

            // Focusing shows only that field's list, holding every stored supplier since nothing
            // is typed yet.
            Assert.True(Named<Entry>(chooser, "supplierSearchBar").Focus());
            Assert.Equal(new[] { "Green Farm", "Sun Farm" }, lists[0].ItemsSource.Cast<string>());
            Assert.Equal(new[] { true, false, false }, lists.Select(list => list.IsVisible));
            Assert.True(Named<Entry>(chooser, "countrySearchBar").Focus());
            Assert.Contains("Italy", lists[1].ItemsSource.Cast<string>());
            Assert.Equal(new[] { false, true, false }, lists.Select(list => list.IsVisible));
            Assert.True(Named<Entry>(chooser, "lottoEntry").Focus());
            Assert.All(lists, list => Assert.False(list.IsVisible));
        }

        [Fact]
        public void CameraAndLibraryPhotosAreSavedCheckedAndEnableAnalyse()
        {
            // The assertions expect the first photo taken to be this all-white one and the second
            // the all-black one.
            Photo("1.png", 0);
            Photo("2.png", 10000);
            var page = CollectPictures();
            var good = TakePhoto(page);
            var bad = TakePhoto(page, "UploadButton");

            Assert.Equal(Color.GreenYellow, good.BackgroundColor);
            Assert.Equal(Color.FromHex("C30E1A"), bad.BackgroundColor);
            Assert.True(Named<Button>(page, "Send").IsEnabled);
            // Photos are stored locally as ImageName_*.jpg, and the same names must appear as
            // blobs in the server container named after the image.
            var thumbnails = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), TakePicture.ImageName + "_*.jpg");
            Assert.Equal(2, thumbnails.Length);
            Assert.Equal(100, SkiaSharp.SKBitmap.Decode(thumbnails[0]).Width);
            Assert.Equal(thumbnails.Select(Path.GetFileName).OrderBy(n => n), Server.Containers[TakePicture.ImageName].Keys.OrderBy(n => n));
        }

        [Fact]
        public void WithoutPhotosTheCameraAndLibraryAreUnavailable()
        {
            var page = CollectPictures();
            Click(Named<ImageButton>(page, "CameraButton"));
            Click(Named<ImageButton>(page, "UploadButton"));

            // No Photo call here, so neither the camera nor the library has a photo and no
            // thumbnail is added.
            Assert.Contains("No camera: No camera available.", Alerts);
            Assert.Contains("No upload: Picking a photo is not suported.", Alerts);
            Assert.Empty(Named<FlexLayout>(page, "flexLayout").Children);
        }

        [Fact]
        public void TappingSelectsAndDeselectsAndRemoveDeletesTheSelectedPhotos()
        {
            Photo("1.png", 0);
            var page = CollectPictures();
            var kept = TakePhoto(page);
            var removed = TakePhoto(page);

            // A tap toggles selection, shown by the border: black when selected, white again after
            // a second tap.
            Tap(kept);
            Assert.Equal(Color.Black, kept.BorderColor);
            Tap(kept);
            Assert.Equal(Color.White, kept.BorderColor);
            Tap(removed);
            var host = Settings.Host;
            Settings.Host = NoServer;
            // With no server the delete fails with an alert and both thumbnails stay, so removal
            // depends on the server.
            Click(Named<ImageButton>(page, "RemoveButton"));
            Assert.Contains("Error: Poor internet connection!!!", Alerts);
            Assert.Equal(2, Named<FlexLayout>(page, "flexLayout").Children.Count);
            Settings.Host = host;
            Click(Named<ImageButton>(page, "RemoveButton"));

            // Only the selected photo goes, both locally and from the container, and the analysis
            // then shows one row.
            Assert.Equal(new Xamarin.Forms.View[] { kept }, Named<FlexLayout>(page, "flexLayout").Children);
            Assert.Single(Server.Containers[TakePicture.ImageName]);
            Click(Named<Button>(page, "Send"));
            Assert.Single(Named<StackLayout>(Shown<View.AnalysisResults>(), "analysisStack").Children);
        }
    }
}
