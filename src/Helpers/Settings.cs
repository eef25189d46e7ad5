/*
 * Stores app-wide values such as the user id, password, access token, login flags, host, analysis
 * results and image and edit flags in the platform settings store through Plugin.Settings, each
 * exposed as a static property. Each getter returns a fixed default ("" or false) when its key has
 * never been written. Each setter writes straight to the store, so any code reading the property
 * afterwards sees the new value.
 */
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TrashAnalyzer.Helpers
{
    /// <summary>
    /// Class that set our settings used in this app
    /// </summary>
    public static class Settings
    {
 
        /// <summary>
        /// This is evaluated on every access rather than cached, so each get or set goes to the
        /// plugin's current instance.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        public static string Id
        {
            // The key is the literal "ID" rather than nameof(Id), so renaming this property keeps
            // its stored key. The other properties use nameof, so renaming one of them changes its
            // key and leaves previously saved values unread.
            get => AppSettings.GetValueOrDefault("ID", "");
            set => AppSettings.AddOrUpdateValue("ID", value);
        }

        public static string Pass
        {
            get => AppSettings.GetValueOrDefault(nameof(Pass), "");
            set => AppSettings.AddOrUpdateValue(nameof(Pass), value);
        }

        public static string AccessToken
        {
            get => AppSettings.GetValueOrDefault(nameof(AccessToken), "");
            set => AppSettings.AddOrUpdateValue(nameof(AccessToken), value);
        }

        public static bool IsLogedIn
        {
            // Because the default is false, a fresh install reads as logged out until something
            // sets this property.
            get => AppSettings.GetValueOrDefault(nameof(IsLogedIn), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsLogedIn), value);
        }

        public static bool IsAuthorized
        {
            get => AppSettings.GetValueOrDefault(nameof(IsAuthorized), false);
            set => AppSettings.AddOrUpdateValue(nameof(IsAuthorized), value);
        }

        public static string Host
        {
            get => AppSettings.GetValueOrDefault(nameof(Host), "");
            set => AppSettings.AddOrUpdateValue(nameof(Host), value);
        }

        public static string AnalyseResults
        {
            get => AppSettings.GetValueOrDefault(nameof(AnalyseResults), "");
            set => AppSettings.AddOrUpdateValue(nameof(AnalyseResults), value);
        }

        public static bool ImageSaved
        {
            get => AppSettings.GetValueOrDefault(nameof(ImageSaved), false);
            set => AppSettings.AddOrUpdateValue(nameof(ImageSaved), value);
        }

        public static bool AnalysisEdited
        {
            get => AppSettings.GetValueOrDefault(nameof(AnalysisEdited), false);
            set => AppSettings.AddOrUpdateValue(nameof(AnalysisEdited), value);
        }
    }
}
