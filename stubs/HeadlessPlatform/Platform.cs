// Stand-in for the phone platform and its renderers (no Xamarin.Forms platform package is served):
// loads an Application headless, as a phone platform does, and delivers what its renderers would:
// Appearing and Disappearing as pages are shown and left, focus, alerts (printed as "title: message"
// and answered with their cancel button) and the back button. The app's UI work runs on one main
// thread, which the caller pumps with Idle().
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HeadlessPlatform
{
    public static class Platform
    {
        static readonly MainThread mainThread = new MainThread();
        static Application app;
        static VisualElement focused;
        static bool initialized;

        /// <summary>
        /// Creates the application on the main thread, starts it and shows its main page.
        /// </summary>
        public static T Load<T>(Func<T> create) where T : Application
        {
            SynchronizationContext.SetSynchronizationContext(mainThread);
            if (!initialized)
            {
                initialized = true;
                Device.PlatformServices = new Services();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(mainThread, Page.AlertSignalName, (page, alert) =>
                {
                    Console.WriteLine($"{alert.Title}: {alert.Message}");
                    alert.SetResult(false);
                });
            }
            // A phone gives every app its documents and local data folders.
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

            var loaded = create();
            app = loaded;
            focused = null;
            Enable(app.MainPage);
            AnswerFocus(app);
            app.DescendantAdded += (s, e) => { if (e.Element is Page page) Enable(page); AnswerFocus(e.Element); };
            app.ModalPushing += (s, e) => { Enable(e.Modal); AnswerFocus(e.Modal); Root.SendDisappearing(); };
            app.ModalPushed += (s, e) => e.Modal.SendAppearing();
            app.ModalPopping += (s, e) => e.Modal.SendDisappearing();
            app.ModalPopped += (s, e) => Root.SendAppearing();
            app.SendStart();
            app.MainPage.SendAppearing();
            Idle();
            return loaded;
        }

        /// <summary>
        /// The top modal page, else the main page.
        /// </summary>
        static Page Root => app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;

        /// <summary>
        /// The innermost page on the screen: the current page of each navigation or tabbed page.
        /// </summary>
        public static Page Shown
        {
            get
            {
                var page = Root;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                return page;
            }
        }

        /// <summary>
        /// Runs the app's pending UI work until no event handler is still under way.
        /// </summary>
        public static void Idle() => mainThread.RunUntilIdle();

        /// <summary>
        /// The phone's back button.
        /// </summary>
        public static void Back()
        {
            Root.SendBackButtonPressed();
            Idle();
        }

        static void Enable(Page page)
        {
            if (page.IsPlatformEnabled)
                return;
            page.IsPlatformEnabled = true;
            if (page is IPageContainer<Page> container)
            {
                page.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == "CurrentPage" && IsShown(page))
                        container.CurrentPage?.SendDisappearing();
                };
                page.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "CurrentPage" && IsShown(page))
                        container.CurrentPage?.SendAppearing();
                };
            }
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                Enable(child);
        }

        /// <summary>
        /// Answers the focus requests of the element and all within it, as a renderer does: the
        /// element that had focus loses it.
        /// </summary>
        static void AnswerFocus(Element element)
        {
            if (element is VisualElement visual)
            {
                ((IVisualElementController)visual).FocusChangeRequested -= FocusChangeRequested;
                ((IVisualElementController)visual).FocusChangeRequested += FocusChangeRequested;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                AnswerFocus(child);
        }

        static void FocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus && focused != null && focused != element)
                ((IVisualElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            ((IVisualElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            focused = e.Focus ? element : null;
            e.Result = true;
        }

        static bool IsShown(Page page)
        {
            while (page.Parent is Page parent)
            {
                if (parent is IPageContainer<Page> container && container.CurrentPage != page)
                    return false;
                page = parent;
            }
            return page == Root;
        }

        class MainThread : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback callback, object state)> work =
                new BlockingCollection<(SendOrPostCallback, object)>();
            int handlersRunning;

            public override void Post(SendOrPostCallback d, object state) => work.Add((d, state));
            public override void OperationStarted() => Interlocked.Increment(ref handlersRunning);
            public override void OperationCompleted() => Interlocked.Decrement(ref handlersRunning);
            public override SynchronizationContext CreateCopy() => this;

            public void RunUntilIdle()
            {
                var deadline = DateTime.UtcNow.AddMinutes(2);
                while (true)
                {
                    if (work.TryTake(out var item, 20))
                        item.callback(item.state);
                    else if (Volatile.Read(ref handlersRunning) == 0)
                        return;
                    else if (DateTime.UtcNow > deadline)
                        throw new TimeoutException("The app is still busy.");
                }
            }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class Services : IPlatformServices
        {
            public bool IsInvokeRequired => SynchronizationContext.Current != mainThread;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => "Headless";

            public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 12,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                _ => 14,
            };

            public Color GetNamedColor(string name) => Color.Default;
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(Size.Zero);

            // Nothing draws, animates, opens links or loads images on this platform.
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }
    }
}
