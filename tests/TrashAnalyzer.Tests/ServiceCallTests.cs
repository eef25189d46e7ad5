using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using HeadlessPlatform;
using TrashAnalyzer.Helpers;
using TrashAnalyzer.Services;
using TrashAnalyzer.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace TrashAnalyzer.Tests
{
    public class ServiceCallTests : AppSession
    {
        readonly ApiServices api = new ApiServices();

        /// <summary>
        /// Registers this test's Email, logs in through the API and stores the token in
        /// Settings.AccessToken, where later calls read it; the token is also returned.
        /// </summary>
        string Token()
        {
            Register();
            return Settings.AccessToken = Call(() => api.LoginAsync(Email, Password)).AccessToken;
        }

        [Fact]
        public void RegisterCommandSignsUpThenAsksToRetryForATakenEmail()
        {
            Start();
            var viewModel = new RegisterViewModel { Email = Email, Password = Password, ConfirmPassword = Password };
            viewModel.RegisterCommand.Execute(null);
            Platform.Idle();
            Assert.Equal("Sign Up sucessfully", RegisterViewModel.Message);
            Assert.True(Server.Passwords.ContainsKey(Email));

            // The same email again is refused by the server, and the static Message then asks to
            // retry.
            viewModel.RegisterCommand.Execute(null);
            Platform.Idle();
            Assert.Equal("Retry later", RegisterViewModel.Message);
        }

        [Fact]
        public void LoginCommandKeepsTheOutcomeAndStoresTheToken()
        {
            Register();
            Start();
            var viewModel = new LoginViewModel { Username = Email, Password = Password };
            viewModel.LoginCommand.Execute(null);
            Platform.Idle();

            Assert.True(viewModel.LoginResponse.IsSuccess);
            Assert.Equal(Email, Server.Tokens[Settings.AccessToken]);
        }

        [Fact]
        public void GetCottonDetailsSetsTheStoredRowsAndNotifies()
        {
            Start();
            // The command must raise PropertyChanged exactly once, for CottonDetails, with the row
            // added after registration.
            var viewModel = new CottonDetailsViewModel { AccessToken = Token() };
            Server.CottonFields.Add(new ApiServer.CottonField(Email, "Green Farm", "Pima"));
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            viewModel.GetCottonDetails.Execute(null);
            Platform.Idle();

            var row = viewModel.CottonDetails.Single();
            Assert.Equal(("Green Farm", "Pima", Email), (row.Fornitore, row.TipoDiCotone, row.UserId));
            Assert.Equal(new[] { "CottonDetails" }, changed);
        }

        [Fact]
        public void ImagesSentToBlobAreKeptAndGraded()
        {
            var token = Token();
            // The first 8 hex digits of the Guid in Email, giving this test a container of its
            // own.
            var container = Email.Substring(4, 8);
            var images = new List<Tuple<string, StreamContent, Frame>>
            {
                Tuple.Create(container + "_1.png", new StreamContent(File.OpenRead(Photo("1.png", 100))), (Frame)null),
                Tuple.Create(container + "_2.png", new StreamContent(File.OpenRead(Photo("2.png", 400))), (Frame)null),
            };
            Call(() => api.SendImageToBlobAsync(images, token));

            var category = Call(() => api.GetCottonCategoryAsync(token, container, Email));
            Assert.Equal(("B", container, Email), (category.wholeCategory, category.ContainerName, category.user));
            // Categories come back in upload order: A for the 1% photo and C for the 4% photo,
            // with B for the whole.
            Assert.Equal(new[] { "A", "C" }, category.imageCategories.Select(i => i.cottonCategory));
        }

        [Fact]
        public void BackupAnalysisReportsWhetherItWasKeptAndGetAnalysisGivesItBack()
        {
            // Only the side effect is needed, since BackupAnalysis reads the stored token.
            Token();
            const string analysis = "[{\"wholeCategory\":\"B\"}]";
            Assert.True(Call(() => api.BackupAnalysis(Email, analysis)));

            Assert.Equal(analysis, Call(() => api.GetAnalysis(Email)));
            // A token the server never issued makes the backup report false.
            Settings.AccessToken = "stale";
            Assert.False(Call(() => api.BackupAnalysis(Email, "[]")));
        }
    }
}
