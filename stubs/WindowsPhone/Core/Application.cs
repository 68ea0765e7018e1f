// Stand-in for the phone platform's Application (System.Windows): the current app, its root visual and resources,
// the screen (Host.Content: 480 x 800 at scale 100), resources read from the named assembly, and the exception hook.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Resources;
using WindowsPhone.StandIn;

namespace System.Windows
{
    public partial class Application
    {
        private UIElement m_rootVisual;

        public Application()
        {
            Current = this;
            Host = new SilverlightHost();
            Resources = new ResourceDictionary();
            // The phone theme's styles are resources of the host.
            Resources["PhoneTextSubtleStyle"] = new Style();
            Resources["PhoneTextNormalStyle"] = new Style();
        }

        public static Application Current { get; private set; }

        internal static void ResetCurrent() { Current = null; }

        public ResourceDictionary Resources { get; private set; }
        public SilverlightHost Host { get; private set; }
        public bool IsTerminated { get; private set; }

        public UIElement RootVisual
        {
            get { return m_rootVisual; }
            set
            {
                if (ReferenceEquals(m_rootVisual, value)) return;
                var old = m_rootVisual;
                m_rootVisual = value;
                if (old != null) old.RaiseUnloadedTree();
                if (value != null) value.RaiseLoadedLater();
            }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public void Terminate()
        {
            // This only sets the flag and records the call, so code after it keeps running; on the
            // platform Terminate ends the app's process at once.
            IsTerminated = true;
            Phone.Hand("Application.Terminate");
        }

        /// <summary>Tells the app's hook of an unhandled exception.</summary>
        internal static void RaiseUnhandled()
        {
            if (Current != null && Current.UnhandledException != null) Current.UnhandledException(Current, new ApplicationUnhandledExceptionEventArgs());
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using (var stream = GetResourceStream(resourceLocator).Stream)
                XamlLoader.Load(component, stream);
        }

        /// <summary>Reads "/Assembly;component/path" from the named assembly's embedded resources (names match in any case).</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string text = uriResource.OriginalString.TrimStart('/');
            int split = text.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            Assembly assembly;
            string path;
            if (split >= 0)
            {
                assembly = Assembly.Load(text.Substring(0, split));
                path = text.Substring(split + ";component/".Length);
            }
            else
            {
                assembly = Current.GetType().Assembly;
                path = text;
            }
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            return new StreamResourceInfo(assembly.GetManifestResourceStream(name));
        }
    }

    public partial class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    public partial class SilverlightHost
    {
        public Content Content { get; } = new Content();
        public Settings Settings { get; } = new Settings();
    }

    public partial class Content
    {
        public double ActualWidth { get; set; } = 480;
        public double ActualHeight { get; set; } = 800;
        public int ScaleFactor { get; set; } = 100;
    }

    public partial class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    public partial class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream) { Stream = stream; }
        public Stream Stream { get; private set; }
    }
}
