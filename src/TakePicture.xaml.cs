/*
 * Lets the user add photos from the camera or the gallery, shows each one as a tappable thumbnail,
 * runs a per-photo check through CheckServices, and then requests an analysis and opens
 * AnalysisResults. Both add handlers follow the same path: reserve a slot in a check-done list,
 * disable Send, build the frame, save or resize the image, await the check, record the photo in
 * imagesToAnalyse, then re-enable Send once no slot in either list is pending. Tapping a thumbnail
 * toggles its selection in imagesToRemove. RemoveButton deletes the selected images on the server
 * and drops them from the page. The file name is the key that links the saved copy, the selection,
 * the check and the analysis entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Model;
using TrashAnalyzer.Services;
using TrashAnalyzer.View;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions.Abstractions;
using System.IO;

namespace TrashAnalyzer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TakePicture : ContentPage
    {
        /// <summary>
        /// Static, so every TakePicture instance shares it and each constructor overwrites it; it
        /// prefixes file names and is sent to GetCottonCategoryAsync as the analysis key.
        /// </summary>
        public static string ImageName;
        private ApiServices apiServices = new ApiServices();
        private CheckServices checkServices = new CheckServices();
        private EditImagesServices editImagesServices = new EditImagesServices();

        /// <summary>
        /// Each entry holds the file name, content over a fresh file stream, the thumbnail frame
        /// and the media file; Item1 is the name RemoveButton matches on, and the list itself is
        /// handed to AnalysisResults.
        /// </summary>
        private List<Tuple<string, StreamContent, Frame, MediaFile>> imagesToAnalyse = new List<Tuple<string, StreamContent, Frame, MediaFile>>();
        /// <summary>
        /// Maps each selected frame (black border) to its file name; being keyed by frame, a
        /// thumbnail can be selected at most once.
        /// </summary>
        private Dictionary<Frame, string> imagesToRemove = new Dictionary<Frame, string>();
        private List<bool> IsCameraCheckDone = new List<bool>();
        private List<bool> IsUploadCheckDone = new List<bool>();

        public TakePicture(string imageName)
        {
            InitializeComponent();
            // Send starts disabled and is enabled only by the completion check at the end of an
            // add handler.
            Send.IsEnabled = false;
            ImageName = imageName;
        }

        private async void CameraButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var cameraPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var writeStoragePermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (cameraPermissionStatus != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                }

                // The Media plugin has to be initialized before IsCameraAvailable and
                // IsTakePhotoSupported are read.
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No camera", "No camera available.", "OK");
                    return;
                }

                // The GUID suffix keeps repeated photos under the same ImageName distinct, e.g.
                // ImageName "bag" gives "bag_<guid>.jpg".
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = ImageName + "_" + Guid.NewGuid().ToString() + ".jpg",
                    SaveToAlbum = false,
                    SaveMetaData = false
                });

                // The Media plugin returns null when the user cancels the camera, and nothing has
                // been added to the page at that point.
                if (file == null)
                    return;

                var imageBox = new Image { HeightRequest = 100, WidthRequest = 100, Margin = new Thickness(1, 1, 1, 1) };
                var frame = new Frame { BackgroundColor = Color.White, Padding = new Thickness(4, 4, 4, 4), Content = imageBox };

                // A one-element list, so the tap handler and IsGoodImage share one reference; taps
                // change the selection only while tapped[0] is true.
                List<bool> tapped = new List<bool> { true };
                // Each photo gets its own slot in IsCameraCheckDone. isDoneIndex is that slot's
                // index (the third photo gets index 2), and IsGoodImage receives both so it can
                // mark this photo's check as finished.
                IsCameraCheckDone.Add(false);
                int isDoneIndex = IsCameraCheckDone.Count() - 1;

                // Send stays disabled while any check is pending and is enabled again only when no
                // slot in IsCameraCheckDone or IsUploadCheckDone is still false.
                Send.IsEnabled = false;
                activityIndicator.IsRunning = true;
                activityIndicator.IsVisible = true;
                activityLabel.Text = "Checking image status...";
                activityLabel.IsVisible = true;

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // tapCounter is captured per photo: odd taps select (black border, entry added),
                // even taps deselect; e.g. taps 1 and 3 select, tap 2 deselects.
                int tapCounter = 0;
                tapGestureRecognizer.Tapped += (s, ex) =>
                {

                    if (tapped[0])
                    {
                        if (++tapCounter % 2 != 0)
                        {
                            frame.BorderColor = Color.Black;
                            // The name is the last path segment after splitting on both
                            // separators, so "dir\sub/x.jpg" gives "x.jpg"; it has to equal Item1
                            // of this photo's imagesToAnalyse entry for removal to find it.
                            imagesToRemove.Add(frame, file.Path.Split('\\').LastOrDefault().Split('/').LastOrDefault());
                        }
                        else
                        {
                            frame.BorderColor = Color.White;
                            imagesToRemove.Remove(frame);
                        }
                    }
                };

                Stream stream = file.GetStream();

                imageBox.GestureRecognizers.Add(tapGestureRecognizer);

                // On UWP the full-size file is shown and copied under its own name into
                // LocalApplicationData; on other platforms SaveAndSetImageSize resizes it to
                // 100x100 under the same name.
                switch (Device.RuntimePlatform)
                {
                    case Device.UWP:
                        imageBox.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                        var fileName = System.IO.Path.Combine(System.Environment
                            .GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                            file.Path.Split('\\').LastOrDefault().Split('/').LastOrDefault());
                        using (Stream inputStream = file.GetStream())
                        using (MemoryStream ms = new MemoryStream())
                        {
                            inputStream.CopyTo(ms);
                            File.WriteAllBytes(fileName, ms.ToArray());
                        }
                        break;
                    default:
                        //resize image
                        stream = await editImagesServices.SaveAndSetImageSize(stream, 100, 100, file.Path.Split('\\').LastOrDefault().Split('/').LastOrDefault());

                        // Each load gets a new stream over the resized bytes, as the loader disposes
                        // the stream it has read.
                        imageBox.Source = ImageSource.FromStream(() => { return new MemoryStream(((MemoryStream)stream).ToArray()); });
                        break;
                }

                // The frame is shown before the check is awaited, so the user sees the thumbnail
                // while "Checking image status..." runs.
                flexLayout.Children.Add(frame);
                // Each StreamContent wraps its own GetStream call, so the check and the later
                // analysis never share a stream. If this await throws, the outer catch runs, and
                // the photo stays on screen without an imagesToAnalyse entry.
                await checkServices.IsGoodImage(new Tuple<string, StreamContent, Frame>(file.Path.Split('\\').LastOrDefault().Split('/').LastOrDefault(), new StreamContent(file.GetStream()), frame), tapped, IsCameraCheckDone, isDoneIndex);
                try
                {
                    imagesToAnalyse.Add(new Tuple<string, StreamContent, Frame, MediaFile>(file.Path.Split('\\').LastOrDefault().Split('/').LastOrDefault(), new StreamContent(file.GetStream()), frame, file));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "Poor internet connection!!!\n\n" + ex.Message, "OK");
                }
                // With two photos in flight, the first to finish still sees the other's false slot
                // and leaves Send disabled; the second to finish enables it and hides the
                // indicator.
                if (!IsCameraCheckDone.Contains(false) && !IsUploadCheckDone.Contains(false))
                {
                    Send.IsEnabled = true;
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                    activityLabel.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        private async void UploadButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var cameraPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var writeStoragePermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (cameraPermissionStatus != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                }

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("No upload", "Picking a photo is not suported.", "OK");
                    return;
                }

                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    SaveMetaData = false
                });

                if (file == null)
                    return;

                // A generated name is used instead of the picked file's path, so this one string
                // names the saved copy, the selection entry, the check and the analysis entry.
                string uploadedImageName = ImageName + "_" + System.Guid.NewGuid().ToString() + ".jpg";

                var imageBox = new Image { HeightRequest = 100, WidthRequest = 100 };
                var frame = new Frame { BackgroundColor = Color.White, Padding = new Thickness(4, 4, 4, 4), Content = imageBox };

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                int tapCounter = 0;
                // IsUploadCheckDone works like IsCameraCheckDone but only for gallery photos; Send
                // is enabled once neither list has a pending check.
                IsUploadCheckDone.Add(false);
                List<bool> tapped = new List<bool> { true };
                int isDoneIndex = IsUploadCheckDone.Count() - 1;

                Send.IsEnabled = false;
                activityIndicator.IsRunning = true;
                activityIndicator.IsVisible = true;
                activityLabel.Text = "Checking image status...";
                activityLabel.IsVisible = true;

                tapGestureRecognizer.Tapped += (s, ex) =>
                {
                    if (tapped[0])
                    {
                        if (++tapCounter % 2 != 0)
                        {
                            frame.BorderColor = Color.Black;
                            imagesToRemove.Add(frame, uploadedImageName);
                        }
                        else
                        {
                            frame.BorderColor = Color.White;
                            imagesToRemove.Remove(frame);
                        }
                    }
                };

                imageBox.GestureRecognizers.Add(tapGestureRecognizer);

                var stream = file.GetStream();

                switch (Device.RuntimePlatform)
                {
                    case Device.UWP:
                        imageBox.Source = ImageSource.FromStream(() => { return file.GetStream(); });
                        var fileName = System.IO.Path.Combine(System.Environment
                            .GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                            uploadedImageName);
                        using (Stream inputStream = file.GetStream())
                        using (MemoryStream ms = new MemoryStream())
                        {
                            inputStream.CopyTo(ms);
                            File.WriteAllBytes(fileName, ms.ToArray());
                        }
                        break;
                    default:
                        //resize image
                        stream = await editImagesServices.SaveAndSetImageSize(stream, 100, 100, uploadedImageName);

                        // The cast requires SaveAndSetImageSize to return a MemoryStream; any
                        // other stream type throws InvalidCastException when the image loads.
                        imageBox.Source = ImageSource.FromStream(() => { return new MemoryStream(((MemoryStream)stream).ToArray()); });
                        break;
                }

                flexLayout.Children.Add(frame);
                try
                {
                    // Here a failed check is caught on the spot, so unlike the camera path the
                    // photo is still added to imagesToAnalyse below.
                    await checkServices.IsGoodImage(new Tuple<string, StreamContent, Frame>(uploadedImageName, new StreamContent(file.GetStream()), frame), tapped, IsUploadCheckDone, isDoneIndex);
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "Poor internet connection!!!\n\n" + ex.Message, "OK");
                }
                imagesToAnalyse.Add(new Tuple<string, StreamContent, Frame, MediaFile>(uploadedImageName, new StreamContent(file.GetStream()), frame, file));

                if (!IsCameraCheckDone.Contains(false) && !IsUploadCheckDone.Contains(false))
                {
                    Send.IsEnabled = true;
                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                    activityLabel.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Each selected image is deleted on the server before its frame, its analysis entry and its
        /// selection are removed, and entries are matched by file name.
        /// </summary>
        private async void RemoveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // ToList takes a snapshot, so removing entries from the dictionary inside the loop
                // does not break the enumeration. If a delete throws, the loop stops: pairs
                // already handled stay removed and the rest stay selected.
                foreach (var item in imagesToRemove.ToList())
                {
                    await apiServices.DeleteImageAsync(Settings.AccessToken, item.Value);
                    flexLayout.Children.Remove(item.Key);
                    // Names carry a GUID, so this normally removes exactly one entry; a photo
                    // whose camera-path check threw has no entry, and nothing is removed for it.
                    imagesToAnalyse.RemoveAll(analysed => analysed.Item1 == item.Value);
                    imagesToRemove.Remove(item.Key);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Poor internet connection!!!\n\n" + ex.Message, "OK");
            }
        }

        private async void Send_Clicked(object sender, EventArgs e)
        {
            // With no photos recorded, only the "Missing pictures!" alert is shown and no request
            // is made.
            if (imagesToAnalyse.Count > 0)
            {
                activityIndicator.IsRunning = true;
                activityIndicator.IsVisible = true;
                activityLabel.Text = "Analyzing...";
                activityLabel.IsVisible = true;
                try
                {
                    CottonCategoryModel cottonCategoryModel = new CottonCategoryModel();

                    // The request repeats until it returns a non-null model with a non-null
                    // wholeCategory; an exception ends the loop and reaches the outer catch, which
                    // reports an internet problem.
                    do
                    {
                        cottonCategoryModel = await apiServices.GetCottonCategoryAsync(Settings.AccessToken, ImageName, Settings.Id);
                    }
                    while (cottonCategoryModel == null || cottonCategoryModel.wholeCategory == null);

                    activityIndicator.IsRunning = false;
                    activityIndicator.IsVisible = false;
                    activityLabel.IsVisible = false;

                    try
                    {
                        // The thumbnails are cleared before navigating, but imagesToAnalyse itself
                        // is passed on to AnalysisResults.
                        flexLayout.Children.Clear();
                        await Navigation.PushAsync(new AnalysisResults(imagesToAnalyse, cottonCategoryModel, ImageName));
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Alert", ex.Message, "OK");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Alert", "Internet problem!\n" + ex.Message, "OK");
                }
            }
            else
            {
                await DisplayAlert("Alert", "Missing pictures!", "OK");
            }
        }

        /// <summary>
        /// The photo and selection lists are emptied on back navigation, while the check-done lists
        /// keep their slots; base.OnBackButtonPressed still decides whether the back press is
        /// handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            imagesToAnalyse.Clear();
            imagesToRemove.Clear();
            return base.OnBackButtonPressed();
        }
    }
}
