// Stand-in for Plugin.Media (not served by the registry), the device's camera and gallery: both hand
// back the picture file named in CALNELOR_PHOTO; with none set there is no camera and the gallery
// returns nothing, as when the user cancels.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Device();

        sealed class Device : IMedia
        {
            static string Photo => Environment.GetEnvironmentVariable("CALNELOR_PHOTO");
            public bool IsCameraAvailable => File.Exists(Photo);
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => PickPhotoAsync();
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(File.Exists(Photo) ? new MediaFile(Photo) : null);
        }
    }
}
