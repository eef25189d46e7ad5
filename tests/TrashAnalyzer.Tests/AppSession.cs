using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ApiServer;
using HeadlessPlatform;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using TrashAnalyzer;
using TrashAnalyzer.Helpers;
using Xamarin.Forms;
using Xunit;

// The app, Xamarin.Forms and the plugins keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrashAnalyzer.Tests
{
    /// <summary>
    /// Each test runs the app as a user would, in a home of its own, against one server stand-in.
    /// </summary>
    public abstract class AppSession : IDisposable
    {
        static readonly WebApplication server = StartServer();
        protected static ServerState Server => server.Services.GetRequiredService<ServerState>();
        protected readonly string Home = Directory.CreateTempSubdirectory("trashanalyzer").FullName;
        protected readonly string Email = $"user{Guid.NewGuid():N}@example.com";
        protected const string Password = "Secret1!";
        /// <summary>A port on this machine where no server listens.</summary>
        protected const string NoServer = "http://127.0.0.1:1";
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;

        static WebApplication StartServer()
        {
            var app = ApiServer.Server.Build(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().Wait();
            return app;
        }

        protected AppSession()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("PHOTOS_DIR", Path.Combine(Home, "photos"));
            Settings.Host = server.Urls.Single();
            App.IsUserSignedIn = false;
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Directory.Delete(Home, true);
        }

        /// <summary>What the platform printed: every alert as "title: message".</summary>
        protected string Alerts => output.ToString();

        protected static App Start() => Platform.Load(() => new App());

        protected static T Shown<T>() where T : Page => Assert.IsType<T>(Platform.Shown);

        protected static T Named<T>(Element page, string name) where T : Element => Assert.IsType<T>(page.FindByName(name));

        protected static IEnumerable<T> All<T>(Element element) => new[] { element }
            .Concat(((IElementController)element).LogicalChildren.SelectMany(All<Element>)).OfType<T>();

        protected static void Type(Entry entry, string text)
        {
            entry.Text = text;
            Platform.Idle();
        }

        protected static void Click(IButtonController button)
        {
            button.SendClicked();
            Platform.Idle();
        }

        protected static void Activate(ToolbarItem item)
        {
            ((IMenuItemController)item).Activate();
            Platform.Idle();
        }

        /// <summary>Awaits a call to the app's code off the main thread, which only Idle runs.</summary>
        protected static T Call<T>(Func<Task<T>> call) => Task.Run(call).Result;

        protected void Register() => Assert.True(Call(() => new Services.ApiServices().RegisterAsync(Email, Password, Password)));

        /// <summary>Signs in through the sign-in screen and returns the chooser.</summary>
        protected ChoseOperationPage LogIn()
        {
            Register();
            Start();
            var login = Shown<LoginPage>();
            Type(Named<Entry>(login, "emailEntry"), Email);
            Type(Named<Entry>(login, "passwordEntry"), Password);
            Click(Named<Button>(login, "loginButton"));
            return Assert.IsType<ChoseOperationPage>(Platform.Shown.Parent);
        }

        /// <summary>Logs in, fills the cotton details and opens TakePicture.</summary>
        protected TakePicture CollectPictures()
        {
            var chooser = LogIn();
            Type(Named<Entry>(chooser, "supplierSearchBar"), "Green Farm");
            Type(Named<Entry>(chooser, "countrySearchBar"), "Italy");
            Type(Named<Entry>(chooser, "cottonTypeSearchBar"), "Pima");
            Named<Picker>(chooser, "annoPicker").SelectedIndex = 0;
            // A lot of its own gives the test a container of its own on the server.
            Type(Named<Entry>(chooser, "lottoEntry"), Email.Substring(4, 8));
            Click(Named<Button>(chooser, "collectPictures"));
            return Shown<TakePicture>();
        }

        /// <summary>Takes the next photo with the camera button and returns its frame.</summary>
        protected static Frame TakePhoto(TakePicture page, string button = "CameraButton")
        {
            Click(Named<ImageButton>(page, button));
            return (Frame)Named<FlexLayout>(page, "flexLayout").Children.Last();
        }

        protected static void Tap(Frame thumbnail) =>
            ((TapGestureRecognizer)thumbnail.Content.GestureRecognizers.Single()).SendTapped(thumbnail.Content);

        /// <summary>A white photo whose first darkPixels of 10,000 pixels are black.</summary>
        protected string Photo(string name, int darkPixels)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Home, "photos")).FullName;
            using var bitmap = new SKBitmap(100, 100);
            bitmap.Erase(SKColors.White);
            for (var i = 0; i < darkPixels; i++)
                bitmap.SetPixel(i % 100, i / 100, SKColors.Black);
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(Path.Combine(dir, name), data.ToArray());
            return Path.Combine(dir, name);
        }
    }
}
