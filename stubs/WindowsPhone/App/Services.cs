// Stands in for the phone platform's services the app calls: MessageBox and Guide's message box (the user's answer
// comes from Phone.DialogAnswers), the share tasks, the main live tile and the media library. Each records what it
// was handed in Phone.Handed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Media;
using StandInPhone = WindowsPhone.StandIn.Phone;

namespace WindowsPhone.StandIn
{
    public static partial class Phone
    {
        /// <summary>The user's button in the dialog now shown (null: dismissed with Back).</summary>
        internal static int? TakeDialogAnswer()
        {
            return DialogAnswers.Count > 0 ? DialogAnswers.Dequeue() : null;
        }
    }
}

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0 }

    public enum MessageBoxResult { None = 0, OK = 1 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            StandInPhone.Hand("MessageBox: " + caption + ": " + messageBoxText);
            return StandInPhone.TakeDialogAnswer() == 0 ? MessageBoxResult.OK : MessageBoxResult.None;
        }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None }

    public static class Guide
    {
        private sealed class Shown : IAsyncResult
        {
            public int? Answer;
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return true; } }
        }

        /// <summary>Shows the box; when the user has answered, the callback runs on the dispatcher.</summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            StandInPhone.Hand("Guide: " + title + ": " + text + " [" + string.Join(", ", buttons) + "]");
            var result = new Shown { Answer = StandInPhone.TakeDialogAnswer(), AsyncState = state };
            if (callback != null) Deployment.Current.Dispatcher.BeginInvoke(() => callback(result));
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Shown)result).Answer;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class ShareLinkTask
    {
        public string Title { get; set; }
        public Uri LinkUri { get; set; }
        public string Message { get; set; }

        public void Show() { StandInPhone.ShowTask("ShareLinkTask: " + Title + ": " + Message + " " + LinkUri); }
    }

    public class ShareMediaTask
    {
        public string FilePath { get; set; }

        public void Show() { StandInPhone.ShowTask("ShareMediaTask: " + FilePath); }
    }
}

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
    }

    public class FlipTileData : ShellTileData
    {
        public string BackContent { get; set; }
    }

    public class ShellTile
    {
        private static readonly ShellTile s_main = new ShellTile();

        static ShellTile() { StandInPhone.Resets.Add(() => s_main.BackContent = null); }

        /// <summary>The app's tiles on the start screen: its main tile.</summary>
        public static IEnumerable<ShellTile> ActiveTiles { get { return new[] { s_main }; } }

        /// <summary>What the tile's back shows now.</summary>
        public string BackContent { get; private set; }

        public void Update(ShellTileData data)
        {
            var flip = data as FlipTileData;
            if (flip != null && flip.BackContent != null) BackContent = flip.BackContent;
            StandInPhone.Hand("ShellTile: back " + BackContent);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public sealed class MediaLibrary : IDisposable
    {
        /// <summary>Keeps the picture in the app-data folder's "Saved Pictures".</summary>
        public Picture SavePicture(string name, Stream source)
        {
            var folder = Path.Combine(StandInPhone.AppDataFolder, "Saved Pictures");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name + ".jpg");
            using (var file = File.Create(path)) source.CopyTo(file);
            StandInPhone.Hand("MediaLibrary: saved " + name);
            return new Picture { Path = path };
        }

        public void Dispose() { }
    }

    public sealed class Picture
    {
        internal string Path;
    }
}

namespace Microsoft.Xna.Framework.Media.PhoneExtensions
{
    public static class MediaLibraryExtensions
    {
        public static string GetPath(this Picture picture) { return picture.Path; }
    }
}
