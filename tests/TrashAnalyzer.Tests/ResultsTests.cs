/*
 * Checks the analysis results page, the ImproveAnswer popup, saving results on the phone and the
 * saved analyses tab. Analyse takes two photos with 100 and 400 dark pixels of 10,000, that is 1%
 * and 4%, and sends them, so the expected grades follow from those levels. Thumbnails are read
 * back from MyDocuments to see whether they were kept or deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HeadlessPlatform;
using Newtonsoft.Json;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Model;
using TrashAnalyzer.View;
using Xamarin.Forms;
using Xunit;

namespace TrashAnalyzer.Tests
{
    public class ResultsTests : AppSession
    {
        static string Documents => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>Takes a photo with 1% and one with 4% dark pixels and analyses them.</summary>
        AnalysisResults Analyse()
        {
            Photo("1.png", 100);
            Photo("2.png", 400);
            var page = CollectPictures();
            TakePhoto(page);
            TakePhoto(page);
            Click(Named<Button>(page, "Send"));
            return Shown<AnalysisResults>();
        }

        /// <summary>
        /// Labels in All's order, the grid first and then its children depth first, so index 0 is
        /// the title and index 1 the grade.
        /// </summary>
        static string[] Header(AnalysisResults page) => All<Label>(Named<Grid>(page, "headerGrid")).Select(l => l.Text).ToArray();

        [Fact]
        public void AnalyseShowsTheWholeGradeAndARowPerPhoto()
        {
            var page = Analyse();

            // The whole sample is graded B, and the header holds exactly the title, grade and
            // band.
            Assert.Equal(new[] { "Cotton Category", "B", "1.5% - 3.0%" }, Header(page));
            Assert.Equal(Color.Yellow, All<Label>(Named<Grid>(page, "headerGrid")).Single(l => l.Text == "B").TextColor);
            var rows = Named<StackLayout>(page, "analysisStack").Children;
            Assert.All(rows, row => Assert.Single(All<Image>(row)));
            // Row order is not checked, so the texts are sorted; the 1% photo gets A at 0% - 1.5%
            // and the 4% photo C at 3.0% - 4.5%.
            Assert.Equal(new[] { "0% - 1.5%", "3.0% - 4.5%", "A", "C" },
                rows.SelectMany(All<Label>).Select(l => l.Text).OrderBy(t => t));
        }

        [Fact]
        public void AnalyseWithoutPhotosAlertsAndARowWithoutItsFileShowsTheName()
        {
            Photo("1.png", 0);
            var page = CollectPictures();
            var removed = TakePhoto(page);
            Tap(removed);
            // Removing the only photo leaves none, so Send alerts instead of opening results.
            Click(Named<ImageButton>(page, "RemoveButton"));
            Click(Named<Button>(page, "Send"));
            Assert.Contains("Alert: Missing pictures!", Alerts);

            TakePhoto(page);
            // The container holds just the new photo; deleting its local copy makes its row show
            // the file name instead.
            var name = Server.Containers[TakePicture.ImageName].Keys.Single();
            File.Delete(Path.Combine(Documents, name));
            Click(Named<Button>(page, "Send"));
            Assert.Contains(name, All<Label>(Named<StackLayout>(Shown<AnalysisResults>(), "analysisStack")).Select(l => l.Text));
        }

        [Fact]
        public void ImproveAnswerSetsTheGradeAndSendsTheLevelUnlessEmptyOrCancelled()
        {
            var page = Analyse();
            // The results page has a single ImageButton, which pushes the popup onto the modal
            // stack.
            Click(All<ImageButton>(page).Single());
            var popup = Shown<ImproveAnswer>();
            // An empty level is not sent; cancelling returns to the page with grade B and nothing
            // received by the server.
            Click(Named<Button>(popup, "sendButton"));
            Assert.Equal("Enter the measured trash level in %.", Named<Label>(popup, "messageLabel").Text);
            Click(Named<Button>(popup, "cancelButton"));
            Assert.Same(page, Platform.Shown);
            Assert.Equal("B", Header(page)[1]);
            Assert.DoesNotContain(Server.ImprovedAnswers, a => a["Email"].ToString() == Email);

            Click(All<ImageButton>(page).Single());
            popup = Shown<ImproveAnswer>();
            // 3.2 falls in the 3.0% - 4.5% band, so the grade becomes C and the header adds the
            // level; the server gets the form's supplier and the level as typed.
            Type(Named<Entry>(popup, "trashLevelEntry"), "3.2");
            Click(Named<Button>(popup, "sendButton"));

            Assert.Same(page, Platform.Shown);
            Assert.Equal(new[] { "C", "3.2%" }, Header(page).Skip(1));
            Assert.True(Settings.AnalysisEdited);
            var answer = Server.ImprovedAnswers.Single(a => a["Email"].ToString() == Email);
            Assert.Equal(("greenfarm", "3.2"), (answer["Supplier"].ToString(), answer["trashLevel"].ToString()));
        }

        [Fact]
        public void SaveOnPhoneStoresTheEditedResultAndBackKeepsItsPhotos()
        {
            var page = Analyse();
            Click(All<ImageButton>(page).Single());
            // 0.4 falls in the 0% - 1.5% band, so the saved whole category is A.
            Type(Named<Entry>(Platform.Shown, "trashLevelEntry"), "0.4");
            Click(Named<Button>(Platform.Shown, "sendButton"));
            var save = Named<Button>(page, "saveLoaclButton");
            Click(save);

            // Saving turns the button into a disabled Saved! and stores the result as a one-item
            // JSON list in Settings.
            Assert.Equal(("Saved!", false), (save.Text, save.IsEnabled));
            var saved = JsonConvert.DeserializeObject<List<CottonCategoryModel>>(Settings.AnalyseResults).Single();
            Assert.Equal((Email, TakePicture.ImageName, "A", "0.4%"), (saved.user, saved.ContainerName, saved.wholeCategory, saved.TrashLevel));
            // Back after saving clears the edited flag and keeps both thumbnails.
            Platform.Back();
            Assert.False(Settings.AnalysisEdited);
            Assert.Equal(2, Directory.GetFiles(Documents, TakePicture.ImageName + "_*").Length);
        }

        [Fact]
        public void BackFromAnUnsavedResultDeletesItsPhotos()
        {
            Analyse();
            Assert.Equal(2, Directory.GetFiles(Documents, TakePicture.ImageName + "_*").Length);
            // Leaving unsaved results deletes their thumbnails and stores nothing in
            // AnalyseResults.
            Platform.Back();

            Shown<TakePicture>();
            Assert.Empty(Directory.GetFiles(Documents, TakePicture.ImageName + "_*"));
            Assert.Equal("", Settings.AnalyseResults);
        }

        [Fact]
        public void SavedAnalysesTabListsSavedResultsAndOpensOne()
        {
            var page = Analyse();
            Click(Named<Button>(page, "saveLoaclButton"));
            // Twice: from results to TakePicture, then to the chooser.
            Platform.Back();
            Platform.Back();
            var chooser = Assert.IsType<ChoseOperationPage>(Platform.Shown.Parent);
            chooser.CurrentPage = chooser.Children[1];
            // Idle lets the tab switch load the saved list before it is read.
            Platform.Idle();

            var saved = JsonConvert.DeserializeObject<List<CottonCategoryModel>>(Settings.AnalyseResults).Single();
            var button = Named<StackLayout>(chooser, "savedAnalysisStack").Children.Cast<Button>().Single();
            // Each saved result is a button showing its container and date on two lines; opening
            // it shows the stored grade and both photos.
            Assert.Equal(saved.ContainerName + "\n" + saved.Date, button.Text);
            Click(button);
            var result = Shown<ResultPage>();
            var texts = All<Label>(result).Select(l => l.Text).ToList();
            Assert.Contains($"User:{Email}\nContainer name: {saved.ContainerName}\nDate: {saved.Date}", texts);
            Assert.Equal(new[] { "B", "1.5% - 3.0%" }, texts.SkipWhile(t => t != "Cotton Category").Skip(1).Take(2));
            Assert.Equal(2, All<Image>(result).Count());
        }

        [Fact]
        public void SavedAnalysesTabAlertsWhenNothingIsSaved()
        {
            var chooser = LogIn();
            chooser.CurrentPage = chooser.Children[1];
            Platform.Idle();

            // With nothing saved the tab alerts and adds no buttons.
            Assert.Contains("Information: There are no saved analyzes!!!", Alerts);
            Assert.Empty(Named<StackLayout>(chooser, "savedAnalysisStack").Children);
        }
    }
}
