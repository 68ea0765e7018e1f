// Stands in for the phone platform's WinRT members the app calls: Windows.Foundation (Size, IAsyncOperation),
// the store (always unpaid: no receipt), the URI launcher, and Windows.Storage's local folder (the app-data folder)
// with the stream extension methods.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using StandInPhone = WindowsPhone.StandIn.Phone;

namespace Windows.Foundation
{
    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override string ToString() { return Width + " x " + Height; }
    }

    public enum AsyncStatus { Completed }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    /// <summary>An operation that has its answer at once: a handler set on it is called straight away.</summary>
    internal class DoneOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult m_result;
        private AsyncOperationCompletedHandler<TResult> m_completed;

        public DoneOperation(TResult result) { m_result = result; }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return m_completed; }
            set { m_completed = value; if (value != null) value(this, AsyncStatus.Completed); }
        }

        public TResult GetResults() { return m_result; }
    }
}

namespace Windows.ApplicationModel.Store
{
    public static class CurrentApp
    {
        public static IAsyncOperation<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
        {
            StandInPhone.Hand("Store: purchase " + productId);
            // The includeReceipt argument is ignored and no store dialog is shown: the answer is
            // always an empty string, which on the platform comes only when no receipt is asked
            // for.
            return new DoneOperation<string>("");
        }
    }
}

namespace Windows.System
{
    public static class Launcher
    {
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            StandInPhone.ShowTask("Launcher: " + uri.OriginalString);
            // This reports success without launching anything, whereas the platform's result says
            // whether a handler for the URI was launched.
            return new DoneOperation<bool>(true);
        }
    }
}

namespace Windows.Storage
{
    public enum CreationCollisionOption { ReplaceExisting = 1 }

    public sealed class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();
        public StorageFolder LocalFolder { get { return new StorageFolder(StandInPhone.AppDataFolder); } }
    }

    public sealed class StorageFolder
    {
        private readonly string m_path;

        internal StorageFolder(string path) { m_path = path; }

        public Task<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            Directory.CreateDirectory(m_path);
            var path = Path.Combine(m_path, desiredName);
            File.Create(path).Dispose();
            return Task.FromResult(new StorageFile(path));
        }

        public Task<StorageFile> GetFileAsync(string name)
        {
            var path = Path.Combine(m_path, name);
            if (!File.Exists(path)) return Task.FromException<StorageFile>(new FileNotFoundException(name));
            return Task.FromResult(new StorageFile(path));
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path) { Path = path; }
        public string Path { get; }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this StorageFile file)
        {
            return Task.FromResult<Stream>(File.OpenRead(file.Path));
        }

        public static Task<Stream> OpenStreamForWriteAsync(this StorageFile file)
        {
            return Task.FromResult<Stream>(new FileStream(file.Path, FileMode.OpenOrCreate, FileAccess.ReadWrite));
        }
    }
}
