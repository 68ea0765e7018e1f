// Stands in for the game's native engine component (HillClimbRacingComp). It has no game: it keeps the
// app's IManagedInterface, the sizes it is set, and the touches and Back presses it receives.
using System.Collections.Generic;
using Windows.Foundation;

namespace HillClimbRacingComp
{
    public enum TouchAction { Down, Move, Up }

    public struct TouchEvent
    {
        public int Id;
        public TouchAction Action;
        public double X;
        public double Y;

        public override string ToString() { return Id + " " + Action + " " + X + "," + Y; }
    }

    public interface IManagedInterface
    {
        void ReloadAdView();
        void ShowMessageBox(string title, string message);
        void AskForRating(string title, string message, string yes, string no);
        void RequestProductPurchaseAsync(string productId, bool includeReceipt, AsyncOperationCompletedHandler<string> handler);
        void ShowAds(bool show);
        void UpdateTileMessages(string[] messages);
        void TrackPage(string url);
        void Terminate();
        void ShareLink(string title, string message, string link);
        void ShareImage(string imagePath);
        void SetValueForKey(string key, string value);
        string GetValueForKey(string key);
        void FlushSettings();
        string GetDeviceLanguage();
    }

    public class Direct3DInterop
    {
        public Direct3DInterop(IManagedInterface managed) { Managed = managed; }

        public IManagedInterface Managed { get; }
        public Size WindowBounds { get; set; }
        public Size NativeResolution { get; set; }
        public Size RenderResolution { get; set; }
        public object ContentProvider { get; private set; }
        public List<TouchEvent> Touches { get; } = new List<TouchEvent>();
        public int BackPresses { get; private set; }

        public object CreateContentProvider() { return ContentProvider = new object(); }
        public void ReportTouches(TouchEvent[] touches) { Touches.AddRange(touches); }
        public void BackPressed() { BackPresses++; }
    }
}
