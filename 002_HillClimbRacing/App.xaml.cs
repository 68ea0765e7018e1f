using System.Diagnostics;
using System.Windows;
using Microsoft.Phone.Controls;

namespace HillClimbRacing
{
    public partial class App : Application
    {
        /// <summary>
        /// The root frame of the phone application; the phone navigates it to the manifest's page.
        /// </summary>
        public static PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            UnhandledException += Application_UnhandledException;

            InitializeComponent();

            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }
    }
}
