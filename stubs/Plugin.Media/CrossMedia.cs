// Stand-in for the Xam.Plugin.Media camera and photo library (not served): photos come from the
// folder named by the environment variable PHOTOS_DIR, in name order. A shot copies the next one to
// a new file named as the app asks, as a camera saves it; a pick returns the next one as it is.
// With no such folder, or no image in it, there is no camera and no library.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class PickMediaOptions
    {
        public bool SaveMetaData { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}

namespace Plugin.Media
{
    public class CrossMedia
    {
        static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp" };
        string folder;
        int next;

        public static CrossMedia Current { get; } = new CrossMedia();

        string[] Photos()
        {
            var dir = Environment.GetEnvironmentVariable("PHOTOS_DIR");
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return new string[0];
            if (dir != folder)
            {
                folder = dir;
                next = 0;
            }
            return Directory.GetFiles(dir).Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        string NextPhoto()
        {
            var photos = Photos();
            return photos.Length == 0 ? null : photos[next++ % photos.Length];
        }

        public bool IsCameraAvailable => Photos().Length > 0;
        public bool IsTakePhotoSupported => Photos().Length > 0;
        public bool IsPickPhotoSupported => Photos().Length > 0;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var photo = NextPhoto();
            if (photo == null)
                return Task.FromResult<MediaFile>(null);
            var shots = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), "Camera");
            Directory.CreateDirectory(shots);
            var shot = Path.Combine(shots, options.Name);
            File.Copy(photo, shot, true);
            return Task.FromResult(new MediaFile(shot));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            var photo = NextPhoto();
            return Task.FromResult(photo == null ? null : new MediaFile(photo));
        }
    }
}
