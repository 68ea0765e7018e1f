/*
 * Hosts a Direct3D drawing surface and serves as the managed side of a native game component. On
 * the surface's first load it creates a Direct3DInterop, then forwards touch frames and back-key
 * presses to it. Through IManagedInterface the component calls back here for message boxes, rating
 * prompts, purchases, ads, tile messages, analytics events, sharing and key-value settings. Most
 * callbacks that touch UI are queued with Dispatcher.BeginInvoke, so they run on the UI thread
 * whichever thread calls them. Settings changes stay in memory until FlushSettings saves them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Tasks;
using Windows.ApplicationModel.Store;
using HillClimbRacingComp;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Media.PhoneExtensions;
using Windows.Foundation;
using Windows.System;
using FlurryWP8SDK;
using FlurryWP8SDK.Models;

namespace HillClimbRacing
{
    public partial class MainPage : PhoneApplicationPage, IManagedInterface
    {
        /// <summary>
        /// The same name is used to find, remove and add the periodic agent, so all three calls in
        /// RegisterBackgroundTask must use this one string.
        /// </summary>
        private const string TileUpdateTaskName = "TileUpdateAgent";

        private PeriodicTask m_tileUpdateAgent = null;
        private Direct3DInterop m_d3dInterop;
        private QualaTor.AdView m_adView;
        /// <summary>
        /// Holds the last visibility ShowAds asked for, so CreateAdView can apply it even when the
        /// ad view is built after ShowAds was called.
        /// </summary>
        private bool m_showAds;
        private IsolatedStorageSettings m_settings;

        public MainPage()
        {
            InitializeComponent();
            // Queued rather than run here, so the ad view is built after the constructor returns
            // and takes LayoutRoot's width at that moment.
            Dispatcher.BeginInvoke(CreateAdView);

            RegisterBackgroundTask();

            Application.Current.Host.Settings.EnableFrameRateCounter = false;

            // Touch.FrameReported is application-wide; the handler ignores frames until the
            // interop exists.
            System.Windows.Input.Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
        }

        private void CreateAdView()
        {
            // The width is fixed when the view is created, so a size change needs ReloadAdView,
            // which builds a new view.
            m_adView = new QualaTor.AdView() { Name = "AdView", Width = LayoutRoot.ActualWidth, Height = 80, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
            LayoutRoot.Children.Add(m_adView);
            ShowAds(m_showAds);
        }
        
        public void ReloadAdView()
        {
            Dispatcher.BeginInvoke(() => {
                 // Does nothing if no ad view exists yet. The replacement view takes on the stored
                 // m_showAds state.
                 if (m_adView != null) {
                     LayoutRoot.Children.Remove(m_adView);
                     CreateAdView();
                 }
            });
        }

        private HillClimbRacingComp.TouchAction GetHcrAction(System.Windows.Input.TouchAction action)
        {
            switch (action)
            {
                case System.Windows.Input.TouchAction.Down:
                    return HillClimbRacingComp.TouchAction.Down;
                case System.Windows.Input.TouchAction.Move:
                    return HillClimbRacingComp.TouchAction.Move;
                case System.Windows.Input.TouchAction.Up:
                    return HillClimbRacingComp.TouchAction.Up;
                default:
                    // Runs inside the Select in Touch_FrameReported, so an unmapped action would
                    // throw out of the whole frame handler.
                    throw new ArgumentException("action");
            }
        }

        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            if (m_d3dInterop == null)
            {
                // Touches that arrive before DrawingSurface_Loaded has created the interop are
                // dropped.
                return;
            }

            // Positions are taken relative to DrawingSurface in logical pixels, the same units as
            // WindowBounds. Each touch keeps its device Id so the native side can follow a finger
            // across frames.
            var hcrTouches = e.GetTouchPoints(DrawingSurface).Select(touch =>
            {
                return new HillClimbRacingComp.TouchEvent
                {
                    Id = touch.TouchDevice.Id,
                    Action = GetHcrAction(touch.Action),
                    X = touch.Position.X,
                    Y = touch.Position.Y,
                };
            }).ToArray();

            m_d3dInterop.ReportTouches(hcrTouches);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (m_d3dInterop != null)
            {
                // While the game exists, the system never handles the back key; the game decides
                // what to do, and it can exit through Terminate.
                e.Cancel = true;
                m_d3dInterop.BackPressed();
            }
            else
            {
                base.OnBackKeyPress(e);
            }
        }

        private void DrawingSurface_Loaded(object sender, RoutedEventArgs e)
        {
            var scaleFactor = Application.Current.Host.Content.ScaleFactor;

            // Loaded can fire more than once, for example when the page is shown again, so the
            // interop is created only on the first call.
            if (m_d3dInterop == null)
            {
                // Create Direct3DInterop first.
                m_d3dInterop = new HillClimbRacingComp.Direct3DInterop(this);
                m_d3dInterop.WindowBounds = new Windows.Foundation.Size(
                    (float)DrawingSurface.ActualWidth,
                    (float)DrawingSurface.ActualHeight
                    );

                // ScaleFactor is a percentage, and Floor(x + 0.5) rounds to the nearest pixel. For
                // example, 480x800 logical at 160 gives 768x1280 physical.
                m_d3dInterop.NativeResolution = new Windows.Foundation.Size(
                    (float)Math.Floor(DrawingSurface.ActualWidth * scaleFactor / 100.0 + 0.5),
                    (float)Math.Floor(DrawingSurface.ActualHeight * scaleFactor / 100.0 + 0.5)
                    );

                // Rendering at native resolution means no scaling is applied between the rendered
                // frame and the screen.
                m_d3dInterop.RenderResolution = m_d3dInterop.NativeResolution;

                // Set DrawingSurface content.
                DrawingSurface.SetContentProvider(m_d3dInterop.CreateContentProvider());
                DrawingSurface.SetManipulationHandler(m_d3dInterop);
            }
        }

        private void RegisterBackgroundTask()
        {
            // An existing registration is removed and a new one added, so each page construction
            // registers a fresh agent. A failure in Remove is ignored.
            m_tileUpdateAgent = ScheduledActionService.Find(TileUpdateTaskName) as PeriodicTask;

            // If the agent is already registered with the system,
            if (m_tileUpdateAgent != null)
            {
                try
                {
                    ScheduledActionService.Remove(TileUpdateTaskName);
                }
                catch (System.Exception)
                {
                }
            }

            m_tileUpdateAgent = new PeriodicTask(TileUpdateTaskName);

            // The description is required for periodic agents. This is the string that the user
            // will see in the background services Settings page on the device.
            m_tileUpdateAgent.Description = "Hill Climb Racing live tile updater.";

            // Place the call to Add in a try block in case the user has disabled agents.
            try
            {
                // If Add fails, m_tileUpdateAgent still refers to the new task, but the system
                // does not have it registered.
                ScheduledActionService.Add(m_tileUpdateAgent);
            }
            catch (InvalidOperationException)
            {
                // No user action required.
            }
            catch (SchedulerServiceException)
            {
                // No user action required.
            }
        }

        public void ShowMessageBox(string title, string message)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // MessageBox.Show takes the message before the caption, so the arguments are
                // swapped relative to this method's parameters.
                MessageBox.Show(message, title, MessageBoxButton.OK);
            });
        }

        public void AskForRating(string title, string message, string yes, string no)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Buttons are yes then no, with yes (index 0) focused. The callback runs when the
                // box closes.
                Guide.BeginShowMessageBox(title, message, new[] { yes, no }, 0, MessageBoxIcon.None, result =>
                {
                    result.AsyncWaitHandle.WaitOne();

                    int? chosen = Guide.EndShowMessageBox(result);

                    // chosen is null when the box is dismissed without a button. Only the first
                    // button opens the store review page.
                    if ((chosen.HasValue) && chosen == 0)
                        Windows.System.Launcher.LaunchUriAsync(new Uri("zune:reviewapp"));
                }, this);
            });
        }

        public void RequestProductPurchaseAsync(string productId, bool includeReceipt, AsyncOperationCompletedHandler<string> handler)
        {
            Dispatcher.BeginInvoke(() =>
            {
                // The method returns before the purchase starts. The caller's handler receives the
                // finished operation and reads its result from it.
                IAsyncOperation<string> purchase = CurrentApp.RequestProductPurchaseAsync(productId, includeReceipt);
                purchase.Completed += handler;
            });
        }

        public void ShowAds(bool show)
        {
            // The value is stored before queuing, so each queued lambda reads the latest request.
            // If two calls arrive quickly, both lambdas apply the final value.
            m_showAds = show;
            Dispatcher.BeginInvoke(() =>
            {
                if (m_adView != null)
                {
                    if (m_showAds)
                    {
                        m_adView.Start();
                        m_adView.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        m_adView.Stop();
                        m_adView.Visibility = Visibility.Collapsed;
                    }
                }
            });
        }

        async private Task SaveTileMessages(string[] messages)
        {
            try
            {
                // ReplaceExisting means each save overwrites the whole file. Messages are joined
                // by newline, e.g. {"a","b"} is written as "a\nb". Any exception is swallowed, so
                // a failed write leaves the previous file or no file.
                Windows.Storage.StorageFile file = await Windows.Storage.ApplicationData.Current.LocalFolder.CreateFileAsync("TileNotifications.txt", Windows.Storage.CreationCollisionOption.ReplaceExisting);

                using (Stream stream = await file.OpenStreamForWriteAsync())
                {
                    StreamWriter writer = new StreamWriter(stream);
                    writer.Write(String.Join("\n", messages));
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void UpdateTileMessages(string[] messages)
        {
            Task.Run(() => {
                // A named Mutex can be opened by any process using the same name. Anyone else
                // taking HillClimbRacing.TileMutex is held off until both the file write and
                // SetRandomMessage finish.
                using (Mutex m = new Mutex(false, "HillClimbRacing.TileMutex"))
                {
                    m.WaitOne();

                    Task task = SaveTileMessages(messages);
                    TileUpdateAgent.SetRandomMessage(messages);
                    // The task is awaited while the mutex is still held, so the release never
                    // comes before the file is written.
                    task.Wait();

                    m.ReleaseMutex();
                }
            });
        }

        public void TrackPage(string url)
        {
            // Examples: "stage/3/start/jeep" logs stage_start with stage=3 and vehicle=jeep.
            // "stage/3/level_complete/5" logs level_complete. "upgrade/engine/4" logs
            // upgrade_purchased. "iap/buy/coins" logs iap with event "buy/coins". Any other url,
            // including stage urls without exactly four parts, is logged under its own text with
            // no parameters.
            String pageName = url;
            List<Parameter> parameters = null;
            String[] urlComponents = url.Split('/');
            String firstComponent = urlComponents.FirstOrDefault();
            if (firstComponent == "stage" && urlComponents.Count() == 4)
            {
                if (urlComponents[2] == "start")
                {
                    pageName = "stage_start";
                    parameters = new List<Parameter>();
                    parameters.Add(new Parameter("stage", urlComponents[1]));
                    parameters.Add(new Parameter("vehicle", urlComponents[3]));
                }
                else if (urlComponents[2] == "level_complete")
                {
                    pageName = "level_complete";
                    parameters = new List<Parameter>();
                    parameters.Add(new Parameter("stage", urlComponents[1]));
                    parameters.Add(new Parameter("level", urlComponents[3]));
                }
            }
            else if (firstComponent == "upgrade")
            {
                pageName = "upgrade_purchased";
                parameters = new List<Parameter>();
                // Needs at least "upgrade/name/level"; a shorter url makes this indexing throw.
                // The "more" branch below needs at least two parts in the same way.
                parameters.Add(new Parameter("name", urlComponents[1]));
                parameters.Add(new Parameter("level", urlComponents[2]));
            }
            else if (firstComponent == "more")
            {
                pageName = "more";
                parameters = new List<Parameter>();
                parameters.Add(new Parameter("event", urlComponents[1]));
            }
            else if (firstComponent == "iap")
            {
                pageName = "iap";
                parameters = new List<Parameter>();
                // Everything after "iap" is rejoined with slashes, so an event name containing
                // slashes is kept whole.
                parameters.Add(new Parameter("event", String.Join("/", urlComponents.Skip(1))));
            }

            if (parameters != null)
            {
                Api.LogEvent(pageName, parameters);
            } 
            else
            {
                Api.LogEvent(pageName);
            }
        }

        public void Terminate()
        {
            Application.Current.Terminate();
        }

        public void ShareLink(string title, string message, string link)
        {
            ShareLinkTask shareLink = new ShareLinkTask();
            shareLink.Title = title;
            // The Uri constructor throws if link is not a well-formed absolute URI.
            shareLink.LinkUri = new System.Uri(link);
            shareLink.Message = message;
            shareLink.Show();
        }

        public void ShareImage(string imagePath)
        {
          using (var library = new MediaLibrary())
            {
               using (var stream = File.OpenRead(imagePath))
                {
                  // The image is first saved to the media library because ShareMediaTask takes a
                  // library path. Each share adds another picture under the same name.
                  var picture = library.SavePicture("Hill Climb Racing Result", stream);
                  var shareMediaTask = new ShareMediaTask();
                  shareMediaTask.FilePath = picture.GetPath();
                  shareMediaTask.Show();
                }
            }
        }

        private IsolatedStorageSettings Settings
        {
            get
            {
                // Fetched on first use and cached; all reads and writes go through this one
                // settings object.
                if (m_settings == null)
                {
                    m_settings = IsolatedStorageSettings.ApplicationSettings;
                }

                return m_settings;
            }
        }

        public void SetValueForKey(string key, string value)
        {
            // Updates an existing key or adds a new one. Either way, nothing reaches storage until
            // FlushSettings calls Save.
            if (Settings.Contains(key))
            {
                Settings[key] = value;
            }
            else
            {
                Settings.Add(key, value);
            }
        }

        public string GetValueForKey(string key)
        {
            if (Settings.Contains(key))
            {
                // The cast holds for values stored by SetValueForKey, which only stores strings.
                return (string)Settings[key];
            }
            else
            {
                // A missing key returns the same value as a key stored with an empty string, so
                // callers cannot tell the two apart.
                return "";
            }
        }

        public void FlushSettings()
        {
            Settings.Save();
        }

        public string GetDeviceLanguage()
        {
            // Returns the UI culture's two-letter code, for example "en" for an English UI.
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
    }
}
