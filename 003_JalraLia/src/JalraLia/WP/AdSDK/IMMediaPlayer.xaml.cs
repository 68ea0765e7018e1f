/*
 * Plays audio and video ads through one shared MediaElement that is recycled for every media, with
 * per-media state kept in a dictionary keyed by string id. The player's Name holds the id of the
 * media that Play last attached, and an empty or null id becomes "anonymous". Play registers a
 * media the first time it sees the id, and a URL is required then. It then sizes the layout and
 * decides whether to load a new source, resume or start playback. Pause, mute, unmute, seek,
 * volume and show or hide calls change the live player only when their id equals that Name; for
 * other ids they change only the stored flags. MediaElement events and a one-second
 * DispatcherTimer write state back into the dictionary and raise the On... events to subscribers.
 */
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace JalraLia.WP.AdSDK
{
    // IMMediaPlayer Control
    internal partial class IMMediaPlayer : UserControl
    {
        /// <summary>
        /// Uses the MediaElement 0 to 1 scale. SetMediaVolume takes a percentage and divides it by
        /// 100, so this equals 90 there.
        /// </summary>
        private const double DEFAULT_VOLUME = 0.9;
        /// <summary>
        /// Key used wherever a caller passes a null or empty id, so every caller without an id
        /// shares one dictionary entry.
        /// </summary>
        private const string ANONYMOUS_ID = "anonymous";
        /// <summary>
        /// Error codes that MediaElement_MediaFailed sends in IMMediaEventArgs.ErrorCode. It picks
        /// one by matching text in the failure message and falls back to MEDIA_UNKNOWN_ERROR.
        /// </summary>
        private const short MEDIA_TYPE_NOT_SUPPORTED = 4;
        private const short MEDIA_NETWORK_ERROR = 2;
        private const short MEDIA_ABORTED = 1;
        private const short MEDIA_UNKNOWN_ERROR = -1;
        private const short MAX_MEDIA_ALLOWED = 2;

        /// <summary>
        /// State for each registered media: source, type, volume, mute, playing, paused and hidden
        /// flags, and its properties. Only the entry whose key equals MediaPlayer.Name is attached
        /// to the player. The Unloaded handler clears the whole dictionary.
        /// </summary>
        private Dictionary<string, IMMediaElement> MediaCollection = new Dictionary<string, IMMediaElement>();

        /// <summary>
        /// Started in MediaElement_CurrentStateChanged when a registered media reaches Playing.
        /// Stopped on pause, end, failure, Closed, hide, Stop and unload.
        /// </summary>
        private DispatcherTimer mediaTracker;
        /// <summary>
        /// Created in code rather than in XAML. Its Name doubles as the id of the attached media,
        /// and most methods compare an incoming id against it.
        /// </summary>
        private MediaElement MediaPlayer;
        /// <summary>
        /// Set by MakeFullScreen, ManageSize and the resize toggle. Resize reads it to choose the
        /// full-screen size or the width and height properties.
        /// </summary>
        internal bool isFullScreen;
        internal bool isInline;
        /// <summary>
        /// Cleared by UpdateMediaProps when it had to fill in a missing size or position. When
        /// cleared, the next Play keeps the stored values instead of copying the new ones, then
        /// sets the flag back to true so later calls copy again.
        /// </summary>
        internal bool heightWidthupdated = true;
        internal bool topLeftUpdated = true;
        /// <summary>
        /// Id that MakeFullScreen or ManageSize last laid out. The container tap handler checks
        /// this id's controls setting, not the player Name.
        /// </summary>
        private string fullScreenMediaId = string.Empty;
        /// <summary>
        /// Counted in tracker ticks. The post-increment test in OnMediaTrack first passes when the
        /// counter is already 6, so the bar hides on the seventh tick after a reset, roughly seven
        /// seconds.
        /// </summary>
        private int controlHideTime = 5;// in secs. To be hidden after this time. 
        private int controlHideTimer;// in secs. 
        /// <summary>
        /// Width in pixels kept for the button and time labels; the progress slider gets the layout
        /// width minus this. With a full-screen width of 480, the slider becomes 239 wide.
        /// </summary>
        private double controlsWidth = (241.0);

        /// <summary>
        /// Filled by SaveState and read and emptied by RestoreState. An empty value makes
        /// RestoreState do nothing.
        /// </summary>
        private string CurrentId = string.Empty;
        private TimeSpan CurrentPosition = new TimeSpan(0, 0, 0, 0, 0); // To be used in case of restore.

        /// <summary>
        /// Inline size that Resize applies when not full screen. The two full-screen values below
        /// are used by MakeFullScreen, ManageSize, Resize and the resize toggle. All four are set
        /// from outside this class.
        /// </summary>
        public double width { get; set; }
        public double height { get; set; }
        public double fullScreenHeight { get; set; }
        public double fullScreenWidth { get; set; }

        /// <summary>
        /// Changes only the flag. The layout size does not change until Resize, MakeFullScreen,
        /// ManageSize or the resize toggle runs.
        /// </summary>
        public bool IsFullScreen
        {
            get { return isFullScreen; }
            set { isFullScreen = value; }
        }

        /// <summary>
        /// Each event carries an Action string such as "play", "pause", "ended", "error", "seek",
        /// "timeupdate" or a mute and unmute variant. Id is the player Name or the id the caller
        /// passed.
        /// </summary>
        internal event Action<IMMediaEventArgs> OnMediaOpened;
        internal event Action<IMMediaEventArgs> OnMediaEnded;
        internal event Action<IMMediaEventArgs> OnMediaFailed;
        internal event Action<IMMediaEventArgs> OnMediaPaused;
        internal event Action<IMMediaVolumeChangeEventArgs> OnMediaMuted;
        internal event Action<IMMediaVolumeChangeEventArgs> OnMediaUnMuted;
        internal event Action<IMMediaEventArgs> OnMediaSeek;
        internal event Action<IMMediaTimeUpdateEventArgs> OnMediaTimeUpdate;
        internal event Action OnFullScreenMediaRemoved;
        internal event Action<bool> OnToggleFullScreen;

        /// <summary>
        /// The element starts with AutoPlay off, so setting Source only loads media until something
        /// calls Play. The layout starts collapsed, and the element joins the visual tree only when
        /// Play registers the first media.
        /// </summary>
        public IMMediaPlayer()
        {
            
            InitializeComponent();
            this.Loaded += IMMediaPlayer_Loaded;
            this.Unloaded += IMMediaPlayer_Unloaded;
            
            MediaPlayer = new MediaElement();
            MediaPlayer.Name = "IMPlayer";
            MediaPlayer.MediaOpened += MediaElement_MediaOpened;
            MediaPlayer.CurrentStateChanged += MediaElement_CurrentStateChanged;
            MediaPlayer.MediaEnded += MediaElement_MediaEnded;
            MediaPlayer.MediaFailed += MediaElement_MediaFailed;
            MediaPlayer.AutoPlay = false;
            MediaPlayer.Tap += MediaPlayer_Tap;
            MediaPlayer.Volume = DEFAULT_VOLUME;
            MediaLayoutRoot.Visibility = Visibility.Collapsed;

            mediaTracker = new DispatcherTimer();
            // A one-second interval matches the whole-second CurrentTime that OnMediaTrack reports
            // and the tick counting behind controlHideTime.
            mediaTracker.Interval = TimeSpan.FromSeconds(1);
            mediaTracker.Tick += OnMediaTrack;

            // The slider works in seconds. Its Maximum is set to the media's NaturalDuration each
            // time playback enters Playing.
            mediaProgress.Minimum = 0;

            HideMediaControlBar();
        }

        /// <summary>
        /// A tap on the video brings the control bar back, subject to the controls setting and a
        /// visible layout. It does not reset the auto-hide counter.
        /// </summary>
        private void MediaPlayer_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            ShowMediaControlBar();
        }

        

        /// <summary>
        /// Mouse counterpart of the tap handler above, with the same conditions.
        /// </summary>
        private void MediaPlayer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowMediaControlBar();
        }

        private void OnMediaTrack(object sender, object e)
        {
            // One time update a tick for the single shared player, once any media is registered.
            // Duration and current time are whole seconds, truncated.
            if (MediaCollection.Count > 0)
            {
                if (MediaPlayer.CurrentState == MediaElementState.Playing)
                {
                    // Raise Time changed event
                    if (OnMediaTimeUpdate != null)
                    {
                        // Example: a clip of 95.7 s reports Duration 95, and a position of 12.9 s
                        // reports CurrentTime 12.
                        var totalTimeFromMedia = MediaPlayer.NaturalDuration.TimeSpan;
                        int secondsOfTotalTime = (int)totalTimeFromMedia.TotalSeconds;
                        OnMediaTimeUpdate(new IMMediaTimeUpdateEventArgs { Action = "timeupdate", CurrentTime = (int)MediaPlayer.Position.TotalSeconds, Duration = secondsOfTotalTime, Id = MediaPlayer.Name });
                    }
                }
            }

            // The slider and labels refresh only while the layout is shown. For a hidden or
            // collapsed player the tick does nothing more.
            if (MediaLayoutRoot.Visibility == Visibility.Visible)
            {
                mediaProgress.Value = MediaPlayer.Position.TotalSeconds;
                UpdateMediaProgressDuration();

                // Only media whose MediaType is 2 auto-hide their controls; for other media the
                // bar stays up once shown.
                if (MediaCollection[MediaPlayer.Name].MediaType == 2)
                {

                    // The counter goes up on every visible tick and goes back to 0 after each hide
                    // or when the container is tapped.
                    if (controlHideTimer++ > controlHideTime)
                    {
                        HideMediaControlBar();
                        controlHideTimer = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Does not map an empty id to "anonymous", so callers make that substitution before
        /// asking.
        /// </summary>
        internal bool IsMediaRegistered(string id)
        {
            if (MediaCollection.ContainsKey(id))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the Minutes and Seconds components of the TimeSpan, so hours drop out: 1:02:05
        /// shows as "02:05" and 95 s shows as "01:35".
        /// </summary>
        private void UpdateMediaProgressDuration()
        {
            TimeSpan currentPosition = MediaPlayer.Position;
            txtCurrentPosition.Text = string.Format("{0}:{1}", currentPosition.Minutes.ToString("00"), currentPosition.Seconds.ToString("00"));
            txtTotal.Text = string.Format("{0}:{1}", MediaPlayer.NaturalDuration.TimeSpan.Minutes.ToString("00"), MediaPlayer.NaturalDuration.TimeSpan.Seconds.ToString("00"));
        }
        /// <summary>
        /// Loads "&lt;state&gt;_light.png" from the ElroFen resources. The name must match an
        /// embedded image, or no icon shows.
        /// </summary>
        private void UpdateControlIcon(string state)
        {
            string imagePath = string.Format("/ElroFen;component/images/{0}_light.png", state);
            // Blocks the calling UI thread for 10 ms before each icon change.
            System.Threading.Thread.Sleep(10);
            this.btnMediaControl.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath, UriKind.Relative));
        }
        private void StopMediaTracker()
        {
            if (mediaTracker != null)
                mediaTracker.Stop();
        }
        private void StartMediaTracker()
        {
            if (mediaTracker != null)
                mediaTracker.Start();
        }
        /// <summary>
        /// Lays out the media from its stored start style. "fullscreen" in any letter case uses the
        /// full-screen size, hides the resize button and moves the play button 24 px in. "normal"
        /// for a video uses its stored size. Audio with "normal", and any other style, leaves the
        /// layout as it is.
        /// </summary>
        private void MakeFullScreen(string id)
        {
            if (!MediaCollection.ContainsKey(id))
                return;
            if (MediaCollection[id].mediaProperties.startStyle.ToLower().Equals("fullscreen"))
            {
                this.MediaLayoutRoot.Visibility = Visibility.Visible;
                this.MediaLayoutRoot.Height = fullScreenHeight;
                this.MediaLayoutRoot.Width = fullScreenWidth;
                this.isFullScreen = true;
                this.isInline = false;
                this.fullScreenMediaId = id;
                this.resize.Visibility = Visibility.Collapsed;
                this.btnMediaControl.Margin = new Thickness(24, 0, 0, 0);
                mediaProgress.Width = MediaLayoutRoot.Width - controlsWidth;
            }
            else if (MediaCollection[id].mediaProperties.startStyle.ToLower().Equals("normal") && (MediaCollection[id].MediaType == Constants.VIDEO_MEDIA))
            {
                this.MediaLayoutRoot.Visibility = Visibility.Visible;
                // Read through .Value, so the stored size must be set. UpdateMediaProps fills in
                // 300 when the caller gives no size.
                Double? height = (MediaCollection[id].mediaProperties as VideoProperties).height;
                Double? width = (MediaCollection[id].mediaProperties as VideoProperties).width;
                this.MediaLayoutRoot.Height = height.Value;
                this.MediaLayoutRoot.Width = width.Value;
                this.resize.Visibility = Visibility.Visible;
                this.btnMediaControl.Margin = new Thickness(0);
                MediaLayoutRoot.Visibility = Visibility.Visible;
                this.fullScreenMediaId = id;
                this.isInline = true;
                this.isFullScreen = false;
                mediaProgress.Width = MediaLayoutRoot.Width - controlsWidth;
            }
        }
        /// <summary>
        /// Shows the bar only when the attached media allows controls and the layout is visible.
        /// The auto-hide counter keeps running from where it is.
        /// </summary>
        private void ShowMediaControlBar()
        {
            if (CanShowMediaControlBar(MediaPlayer.Name) && MediaLayoutRoot.Visibility == Visibility.Visible)
            {
                this.mediaPlayerContainer.Visibility = Visibility.Visible;
                this.stkMediaControls.Visibility = Visibility.Visible;
                this.stkMask.Visibility = Visibility.Visible;
                this.btnMediaControl.Visibility = Visibility.Visible;
            } 
        }
        /// <summary>
        /// Leaves mediaPlayerContainer visible, so the video stays on screen and only the overlay
        /// controls disappear.
        /// </summary>
        private void HideMediaControlBar()
        {
            this.stkMask.Visibility = Visibility.Collapsed;
            this.stkMediaControls.Visibility = Visibility.Collapsed;
            this.btnMediaControl.Visibility = Visibility.Collapsed;
        }
        // Interface methods
        internal void Pause(string id)
        {
            if (string.IsNullOrEmpty(id))
                id = ANONYMOUS_ID;

            // An unknown id throws a plain Exception instead of being ignored.
            if (!IsMediaRegistered(id))
            {
                throw new Exception("Invalid Media Id");
            }

            // The id must match the player Name, as registered; any other id only logs an error.
            if (MediaPlayer.CurrentState == MediaElementState.Playing && MediaPlayer.CanPause && MediaPlayer.Name.Equals(id))
            {
                MediaPlayer.Pause();
                // IsPaused marks a pause requested through this method. PlayPausedAudio skips
                // media with this flag when it resumes.
                MediaCollection[id].IsPlaying = false;
                SDKUtility.LogDebug(string.Format("IMMediaPLayer::Pause. Media paused Id:[{0}]", id));
                MediaCollection[id].IsPaused = true;
                StopMediaTracker();
                UpdateControlIcon("play");
            }
            else
            {
                SDKUtility.LogError(string.Format("Media. Unable to Pause media : {0}", id));
            }
        }
        /// <summary>
        /// Takes the volume as a percentage. The value is stored for the media and pushed to the
        /// player only if that media is attached now; otherwise Play applies the stored value
        /// later.
        /// </summary>
        internal void SetMediaVolume(VolumeProperty volProps)
        {
            if (string.IsNullOrEmpty(volProps.id))
            {
                volProps.id = ANONYMOUS_ID;
            }

            if (!IsMediaRegistered(volProps.id))
            {
                throw new Exception("Invalid Media Id");
            }

            // Example: 50 gives 0.5 and 0 gives 0.0.
            double volume = volProps.volume / 100.00;
            MediaCollection[volProps.id].Volume = System.Convert.ToDouble(volume);
            if (MediaPlayer.Name.Equals(volProps.id))
            {
                MediaPlayer.Volume = volume;
            }
            // A positive volume unmutes the shared player when the id is the current media. A
            // volume of 0 leaves the mute state unchanged.
            if (volume > 0 && MediaPlayer.Name.Equals(volProps.id))
            {
                MediaPlayer.IsMuted = false;
            }
        }
        /// <summary>
        /// For the attached media, it unmutes and raises OnMediaUnMuted ("unMuteAudio" or
        /// "unMuteVideo") only when the player was actually muted. For another id it clears the
        /// stored flag, which Play reads through ShouldMuteMedia when that media is next attached.
        /// </summary>
        public void UnMuteMedia(string id)
        {
            if (string.IsNullOrEmpty(id))
                id = ANONYMOUS_ID;

            if (!IsMediaRegistered(id))
            {
                throw new Exception("Invalid Media Id");
            }

            if (MediaPlayer.Name.Equals(id))
            {
                if (MediaPlayer.IsMuted)
                {
                    MediaPlayer.IsMuted = false;
                    MediaCollection[id].IsMute = false;
                    SDKUtility.LogDebug(string.Format("IMMediaPlayer::UnMuteMedia. Id:[{0}]", id));
                    if (MediaCollection[id].MediaType == Constants.AUDIO_MEDIA)
                    {
                        if (OnMediaUnMuted != null)
                            OnMediaUnMuted(new IMMediaVolumeChangeEventArgs { Action = "unMuteAudio", Id = id, e = null, expRoutedEvent = null, Volume = MediaCollection[id].Volume });
                    }
                    else
                    {
                        if (OnMediaUnMuted != null)
                            OnMediaUnMuted(new IMMediaVolumeChangeEventArgs { Action = "unMuteVideo", Id = id, e = null, expRoutedEvent = null, Volume = MediaCollection[id].Volume });
                    }
                }
            }
            else
            {
                MediaCollection[id].IsMute = false;
            }

        }
        /// <summary>
        /// For the attached media, it mutes the player and raises OnMediaMuted each time, even if
        /// the player was already muted. For another id it only sets the stored flag, which Play
        /// applies later.
        /// </summary>
        public void MuteMedia(string id)
        {

            if (string.IsNullOrEmpty(id))
                id = ANONYMOUS_ID;

            if (!IsMediaRegistered(id))
            {
                throw new Exception("Invalid Media Id");
            }

            if (MediaPlayer.Name.Equals(id))
            {
                MediaPlayer.IsMuted = true;
                MediaCollection[id].IsMute = true;
                SDKUtility.LogDebug(string.Format("IMMediaPlayer::MuteMedia. Id:[{0}]", id));
                if (MediaCollection[id].MediaType == Constants.AUDIO_MEDIA)
                {
                    if (OnMediaMuted != null)
                        OnMediaMuted(new IMMediaVolumeChangeEventArgs { Action = "muteAudio", Id = id, e = null, expRoutedEvent = null, Volume = MediaCollection[id].Volume });
                }
                else
                {
                    if (OnMediaMuted != null)
                        OnMediaMuted(new IMMediaVolumeChangeEventArgs { Action = "muteVideo", Id = id, e = null, expRoutedEvent = null, Volume = MediaCollection[id].Volume });
                }
            }
            else
            {
                MediaCollection[id].IsMute = true;
            }


        }
        /// <summary>
        /// Works only when the media is attached and the element reports CanSeek; otherwise it logs
        /// an error and raises no event.
        /// </summary>
        internal void Seek(SeekProperties seekProps)
        {
            // Seek to the Specified position provided in the seekProps. (given in seconds)
            if (string.IsNullOrEmpty(seekProps.id))
            {
                seekProps.id = ANONYMOUS_ID;
            }

            if (!IsMediaRegistered(seekProps.id))
            {
                throw new Exception("Invalid Media Id");
            }

            if (MediaPlayer.CanSeek && MediaPlayer.Name.Equals(seekProps.id))
            {
                // The TimeSpan arguments are days, hours, minutes and seconds, so a time of 75
                // becomes 00:01:15.
                MediaPlayer.Position = new TimeSpan(0, 0, 0, seekProps.time);
                // The slider is zeroed and put back to the real position on the next tracker tick.
                mediaProgress.Value = 0;
                SDKUtility.LogDebug(string.Format("Media Seeked Id:[{0}]", seekProps.id));

                // For video, Reset also shows "00:00" and turns the button icon back to "play".
                if (MediaCollection[seekProps.id].MediaType == Constants.VIDEO_MEDIA)
                {
                    Reset();
                }

                if (OnMediaSeek != null)
                    OnMediaSeek(new IMMediaEventArgs { Action = "seek", Id = seekProps.id, e = null, expRoutedEvent = null });
            }
            else
            {
                SDKUtility.LogError(string.Format("Unable to seek Media with Id:{0}", seekProps.id));
            }
        }
        /// <summary>
        /// Unlike the other id-based methods, this one does not map an empty id to "anonymous". It
        /// acts only on a video that is attached now.
        /// </summary>
        internal void HideVideo(string id)
        {
            if (!IsMediaRegistered(id))
            {
                throw new Exception("Invalid Media Id");
            }

            if (MediaCollection[id].MediaType == Constants.VIDEO_MEDIA && MediaPlayer.Name.Equals(id))
            {
                // If the video is not playing, Pause only logs an error, and the hide still goes
                // ahead.
                Pause(id);
                MediaCollection[id].IsPlaying = false;
                MediaCollection[id].IsHidden = true;
                ShowHide(false);
                StopMediaTracker();
            }
        }

        /// <summary>
        /// Changes only the root layout's visibility; no flags or timers are touched.
        /// </summary>
        internal void ShowHide(bool displayStatus) {
            if (displayStatus)
            {
                MediaLayoutRoot.Visibility = Visibility.Visible;
            }
            else
            {
                MediaLayoutRoot.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// True if the full-screen flag is set, even when the layout is collapsed.
        /// </summary>
        internal bool MediaPlayerVisible()
        {
            if (isFullScreen || MediaLayoutRoot.Visibility == Visibility.Visible)
                return true;
            return false;
        }
        /// <summary>
        /// Shows the layout again for the attached video. It does not resume playback or restart
        /// the tracker.
        /// </summary>
        internal void ShowVideo(string id)
        {
            SDKUtility.LogDebug( string.Format("IMMediaPlayer::ShowVideo called with id [{0}]",id));
            if (!IsMediaRegistered(id))
            {
                throw new Exception("Invalid Media Id");
            }

            if (MediaCollection[id].MediaType == Constants.VIDEO_MEDIA && MediaPlayer.Name.Equals(id))
            {
                MediaCollection[id].IsHidden = false;
                ShowHide(true);
                 
            }
            else
            {
                SDKUtility.LogError(string.Format("Unable to Show Video {0}", id));
            }
        }
        internal void RemoveFullScreenMedia()
        {

        }
        /// <summary>
        /// Reopens the controls only if they are collapsed and the laid-out media allows them. It
        /// resets the counter so the auto-hide delay starts again.
        /// </summary>
        private void mediaPlayerContainer_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (CanShowMediaControlBar(fullScreenMediaId) && stkMediaControls.Visibility == Visibility.Collapsed)
            {
                stkMediaControls.Visibility = Visibility.Visible;
                this.stkMask.Visibility = Visibility.Visible;
                this.btnMediaControl.Visibility = Visibility.Visible;
                controlHideTimer = 0;
            }
        }
        /// <summary>
        /// Leaves the total-time label as it is, because only the position label and the slider go
        /// back to zero.
        /// </summary>
        private void Reset()
        {
            mediaProgress.Value = 0;
            txtCurrentPosition.Text = "00:00";
            UpdateControlIcon("play"); // Event other then Pause and play that will toggle the icon to play.
        }

        /// <summary>
        /// This checks only the shared player's state, so at most one entry actually changes
        /// playback. A media paused by the user (IsPaused) is never resumed. When onlyAudio is
        /// true, a playing video is not paused.
        /// </summary>
        internal void PlayPausedAudio(bool shouldPlay, bool onlyAudio)
        {
            if (shouldPlay)
            {
                foreach (KeyValuePair<string, IMMediaElement> media in MediaCollection)
                {
                    // Checks the shared player's state on every pass, not the entry's own flags,
                    // so each entry that is not user-paused gets a Play call and IsPlaying set to
                    // true. That entry need not be the one attached.
                    if (MediaPlayer.CurrentState == MediaElementState.Paused)
                    {
                        if (MediaCollection[media.Key].IsPaused == false)
                        {
                            MediaPlayer.Play();
                            MediaCollection[media.Key].IsPlaying = true;
                        }
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, IMMediaElement> media in MediaCollection)
                {
                    if (MediaPlayer.CurrentState == MediaElementState.Playing)
                    {
                        if (onlyAudio)
                        {
                            // Checks the type of the attached media, not of the entry being
                            // visited. When onlyAudio is set, every pass skips while a video is
                            // attached.
                            if (MediaCollection[MediaPlayer.Name].MediaType == Constants.VIDEO_MEDIA)
                                continue;
                        }
                        MediaPlayer.Pause();
                        MediaCollection[media.Key].IsPlaying = false;
                    }
                }
                // Runs after every pausing pass, whether or not any Pause call was made.
                StopMediaTracker();
            }

        }

        #region media playback related
        /// <summary>
        /// Reloads the stored URL of the media saved by SaveState. It plays at once only if that
        /// media was marked playing. Clearing CurrentId makes a second call do nothing.
        /// </summary>
        internal void RestoreState()
        {
            if (!string.IsNullOrEmpty(CurrentId))
            {
                MediaPlayer.Source = new System.Uri(MediaCollection[CurrentId].mediaProperties.url);
                if (MediaCollection[CurrentId].IsPlaying)
                {
                    MediaPlayer.AutoPlay = true;
                    MediaPlayer.Play();
                }
                CurrentId = string.Empty;
            }
        }

        /// <summary>
        /// Does nothing unless the player Name is a registered id. The AutoPlay value chosen here
        /// makes the next source load start playing if the media was playing.
        /// </summary>
        internal void SaveState()
        {
            if (IsMediaRegistered(MediaPlayer.Name))
            {
                CurrentId = MediaPlayer.Name;
                CurrentPosition = MediaPlayer.Position;
                if (MediaCollection[CurrentId].IsPlaying)
                {
                    MediaPlayer.AutoPlay = true;
                }
                else
                {
                    MediaPlayer.AutoPlay = false;
                }
            }

        }

        internal void Play(string url, MediaProperties mediaProperties)
        {
            string id = string.Empty;
            bool isVideoMedia = false;
            SDKUtility.LogDebug("Play Media");
            // The media type comes from the runtime type of the properties: VideoProperties means
            // video, and anything else is treated as audio.
            if (mediaProperties as VideoProperties != null)
                isVideoMedia = true;
            // A media that is not yet registered cannot be played without a URL.
            if (!IsMediaRegistered(mediaProperties.id) && string.IsNullOrEmpty(url))
            {
                string error = string.Format("Invalid media id:[{0}]", mediaProperties.id);
                throw new Exception(error);
            }
            if (string.IsNullOrEmpty(mediaProperties.id))
            {
                id = ANONYMOUS_ID;
                mediaProperties.id = id;
            }
            else
            {
                id = mediaProperties.id;
            }
            if (!MediaCollection.ContainsKey(id))
            {

                // A URL made of only whitespace is rejected too, and the Uri constructor below
                // throws if the URL is not absolute.
                if (string.IsNullOrWhiteSpace(url))
                {
                    string error = string.Format("Invalid media URL id:[{0}]", id);
                    throw new Exception(error);
                }
                IMMediaElement media = new IMMediaElement();
                media.Name = id;
                media.Source = new System.Uri(url, UriKind.Absolute);
                media.Volume = DEFAULT_VOLUME;
                media.mediaProperties = mediaProperties;
                media.IsPlaying = false;
                media.IsPaused = false;
                if (isVideoMedia)
                {
                    media.MediaType = Constants.VIDEO_MEDIA;
                    // The handler is removed and then added, so it is attached once however many
                    // videos register.
                    mediaPlayerContainer.Tap -= mediaPlayerContainer_Tap;
                    mediaPlayerContainer.Tap += mediaPlayerContainer_Tap;
                }
                else
                {
                    media.MediaType = Constants.AUDIO_MEDIA;
                }
                media.LastErroredOut = false;
                // Attach the media to the top level media player.(TopLevel means, media added to the root frame) We will be recycling the media.
                MediaPlayer.Source = new System.Uri(url, UriKind.Absolute);
                // Reset runs before the rename, so the new media starts with a zero slider,
                // "00:00" and a play icon.
                Reset();
                MediaPlayer.Name = id;
                // The shared element joins the container once; later registrations only change its
                // Source and Name.
                if (!mediaPlayerContainer.Children.Contains(MediaPlayer))
                {
                    mediaPlayerContainer.Children.Add(MediaPlayer);
                }
                if (isVideoMedia)
                {
                    VideoProperties videoProps = (VideoProperties)media.mediaProperties;
                    // A video registered with audio "muted" starts muted. Play applies this flag
                    // later through ShouldMuteMedia.
                    if (videoProps.audio.Equals("muted"))
                    {
                        media.IsMute = true;
                    }
                }
                MediaCollection.Add(id, media);
            }
            else
            {
                // A registered id keeps its media type, and passing the other kind of properties
                // throws.
                if ((MediaCollection[id].MediaType == Constants.VIDEO_MEDIA) && !(mediaProperties is VideoProperties))
                {
                    throw new Exception(string.Format("Id {0} does not have audio url " , id));
                }
                else if ((MediaCollection[id].MediaType == Constants.AUDIO_MEDIA) && !(mediaProperties is AudioProperties))
                {
                    throw new Exception(string.Format("Id {0} does not have video url ", id));
                }
                // An empty URL on a repeat call reuses the stored URL.
                if (string.IsNullOrEmpty(url))
                {
                    url = MediaCollection[id].mediaProperties.url;
                }
                // Example: if UpdateMediaProps filled a missing size, the stored size stays and
                // the flag turns true again, so the next update copies normally.
                if (heightWidthupdated)
                {
                    if (isVideoMedia != false)
                    {
                        (MediaCollection[id].mediaProperties as VideoProperties).height = (mediaProperties as VideoProperties).height;
                        (MediaCollection[id].mediaProperties as VideoProperties).width = (mediaProperties as VideoProperties).width;
                    }

                }
                else
                {
                    heightWidthupdated = true;
                }

                if (topLeftUpdated)
                {
                    if (isVideoMedia != false)
                    {
                        (MediaCollection[id].mediaProperties as VideoProperties).top = (mediaProperties as VideoProperties).top;
                        (MediaCollection[id].mediaProperties as VideoProperties).left = (mediaProperties as VideoProperties).left;
                    }

                }
                else
                {
                    topLeftUpdated = true;
                }

                // Only a "fullscreen" start style overwrites the stored one, so a later "normal"
                // cannot undo a stored full-screen style.
                if (mediaProperties.startStyle.ToLower().Equals("fullscreen"))
                    MediaCollection[id].mediaProperties.startStyle = mediaProperties.startStyle;
            }
            // Make full screen before playing it. if the startStyle is fullscreen

            MakeFullScreen(mediaProperties.id);

            // To show media controls when media starts playing
            ShowMediaControlBar();
            // AutoPlay is off so the source changes below only load. The autoplay checks further
            // down decide whether playback starts.
            MediaPlayer.AutoPlay = false;
            if (!MediaCollection[id].Name.Equals(MediaPlayer.Name))
            {
                MediaPlayer.Name = MediaCollection[id].Name;
            }

            // If the player is Closed, or is playing a different source, the new URL is loaded
            // with the layout hidden and the tracker stopped. The layout that MakeFullScreen just
            // showed is collapsed again here.
            if ((MediaPlayer.CurrentState == MediaElementState.Playing && !MediaPlayer.Name.Equals(mediaProperties.id)) ||
                ((MediaPlayer.CurrentState == MediaElementState.Playing && MediaPlayer.Source != MediaCollection[id].Source) || MediaPlayer.CurrentState == MediaElementState.Closed))
            {
                // Pause the current media playback. Set other one to play.
                MediaPlayer.Source = new System.Uri(url, UriKind.Absolute);
                StopMediaTracker();

                ShowHide(false);
                Reset();
            }
            else if (MediaPlayer.CurrentState == MediaElementState.Paused || MediaPlayer.CurrentState == MediaElementState.Buffering || MediaPlayer.CurrentState == MediaElementState.Opening )
            {
                // If the source is the same, playback resumes where it stopped; otherwise the new
                // URL is loaded while paused or opening.
                if (MediaPlayer.Source.Equals(MediaCollection[id].Source))
                {
                    MediaPlayer.Play();
                    UpdateControlIcon("pause");
                }
                else
                {
                    MediaPlayer.Source = new System.Uri(url, UriKind.Absolute);
                }
            }
            else if (!(MediaPlayer.CurrentState == MediaElementState.Playing && MediaPlayer.Source.Equals(MediaCollection[id].Source) &&
               MediaPlayer.Name.Equals(id)))
            {
                MediaPlayer.Source = new System.Uri(url, UriKind.Absolute);
            }

            // autoplay true starts playback at once. Without it, audio with a "normal" start style
            // starts anyway. Other media wait for the play button.
            if (MediaCollection[id].mediaProperties.autoplay != null && MediaCollection[id].mediaProperties.autoplay == true)
            {
                MediaPlayer.AutoPlay = true;
                MediaPlayer.Play();
                UpdateControlIcon("pause");
            }
            else
            {
                if ((MediaCollection[id].MediaType == Constants.AUDIO_MEDIA && MediaCollection[id].mediaProperties.startStyle.ToLower().Equals("normal")))
                {
                    // Auto play audio and 
                    MediaPlayer.AutoPlay = true;
                    MediaPlayer.Play();
                    UpdateControlIcon("pause");
                }
            }
            // The stored mute flag wins. The element is explicitly unmuted otherwise, so mute
            // state from the previous media does not carry over.
            if (ShouldMuteMedia(id))
            {
                MediaPlayer.IsMuted = true;
                MediaCollection[id].IsMute = true;
            }
            else
            {
                MediaPlayer.IsMuted = false;
            }
            if (MediaCollection.ContainsKey(id))
            {
                // The stored per-media volume, 0.9 unless SetMediaVolume changed it, replaces
                // whatever the previous media used.
                MediaPlayer.Volume = MediaCollection[id].Volume;
            }
            else
            {
                MediaPlayer.Volume = DEFAULT_VOLUME;// get volume from media collection. Else default volume.
            }           
        }
        #endregion
        #region event handlers

        /// <summary>
        /// For a registered id this returns the stored IsMute flag, which Play sets from the
        /// video's audio "muted" setting and MuteMedia and UnMuteMedia change.
        /// </summary>
        private bool ShouldMuteMedia(string id)
        {
            if(MediaCollection.ContainsKey(id))
            {
                return MediaCollection[id].IsMute;
            }
            else
            {
                // check from the property
                if (MediaCollection[id].MediaType == Constants.VIDEO_MEDIA)
                {
                    if ((MediaCollection[id].mediaProperties as VideoProperties).audio.Equals("muted"))
                    {
                        return true;
                    }
                }
            }

            return false;
            
        }
        private void MediaPlayer_BufferingProgressChanged(object sender, System.Windows.RoutedEventArgs e)
        {
        }
         
        /// <summary>
        /// The timer stops first so no later tick reads the player or the dictionary. After this
        /// the collection is empty and the element is detached and released.
        /// </summary>
        private void IMMediaPlayer_Unloaded(object sender, RoutedEventArgs e)
        {
            mediaTracker.Stop();
            MediaCollection.Clear();
            mediaPlayerContainer.Children.Remove(MediaPlayer);
            MediaPlayer.Source = null;
            MediaPlayer = null;
        }

        private void IMMediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// From Closed, Paused, Stopped or Opening it starts playback. From Playing it pauses
        /// through Pause, which also sets IsPaused. Other states, such as Buffering, are ignored.
        /// </summary>
        private void btnMediaControl_Click(object sender, MouseButtonEventArgs e)
        {
            if (this.MediaPlayer.CurrentState == MediaElementState.Closed || this.MediaPlayer.CurrentState == MediaElementState.Paused ||
                this.MediaPlayer.CurrentState == MediaElementState.Stopped || this.MediaPlayer.CurrentState == MediaElementState.Opening)
            {
                MediaPlayer.AutoPlay = true;
                // Mute is cleared and then set again only from the video's audio "muted" setting.
                // The stored IsMute flag is not consulted here.
                if (MediaPlayer.IsMuted)
                    MediaPlayer.IsMuted = false;
                if (ShouldMuteAudio(MediaPlayer.Name))
                    MediaPlayer.IsMuted = true;
                MediaPlayer.Play();
                UpdateControlIcon("pause");
            }
            else if (this.MediaPlayer.CurrentState == MediaElementState.Playing)
            {
                Pause(MediaPlayer.Name);
                UpdateControlIcon("play");
            }
        }

        /// <summary>
        /// True only for a video whose properties say audio "muted"; audio media always return
        /// false.
        /// </summary>
        private bool ShouldMuteAudio(string id)
        {
            if (MediaCollection[id].MediaType == Constants.VIDEO_MEDIA)
            {
                VideoProperties videoProps = (VideoProperties)MediaCollection[id].mediaProperties;
                if (videoProps.audio.Equals("muted"))
                {
                    return true;
                }
            }
            return false;
        }

        private void mediaProgress_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
        }

        /// <summary>
        /// The slider range is in seconds, so its value at the end of a drag becomes the new
        /// position directly.
        /// </summary>
        private void mediaProgress_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            MediaPlayer.Position = TimeSpan.FromSeconds((sender as Slider).Value);
        }

        /// <summary>
        /// Toggles between full-screen size and the video's stored size, swaps the expand or
        /// collapse icon, and sets the slider width to the new layout width minus 241.
        /// OnToggleFullScreen gets the new state.
        /// </summary>
        private void Resize_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isFullScreen)
            {
                MediaLayoutRoot.Height = (double)(MediaCollection[MediaPlayer.Name].mediaProperties as VideoProperties).height;
                MediaLayoutRoot.Width = (double)(MediaCollection[MediaPlayer.Name].mediaProperties as VideoProperties).width;
                mediaProgress.Width = MediaLayoutRoot.Width - controlsWidth;
                isFullScreen = false;
                UpdateExpandCollapseImage("resize");
            }
            else
            {
                isFullScreen = true;
                MediaLayoutRoot.Height = fullScreenHeight;
                MediaLayoutRoot.Width = fullScreenWidth;
                UpdateExpandCollapseImage("collapse");
                mediaProgress.Width = MediaLayoutRoot.Width - controlsWidth;
            }

            if(OnToggleFullScreen !=null)
                OnToggleFullScreen(isFullScreen);
        }

        /// <summary>
        /// Stops the shared player even when the removed id is not the attached one. The player
        /// keeps its Name and Source.
        /// </summary>
        public void RemoveMedia(string id)
        {
            if (MediaCollection.ContainsKey(id))
            {
                MediaPlayer.Stop();
                MediaCollection.Remove(id);
            }
        }
        /// <summary>
        /// Ignores ids. It stops whatever is attached, stops the tracker and collapses the layout;
        /// registered media stay in the dictionary.
        /// </summary>
        public void Stop()
        {
            MediaPlayer.Stop();
            mediaTracker.Stop();
            this.MediaLayoutRoot.Visibility = System.Windows.Visibility.Collapsed;
            Reset();

        }
        public void Close(string id)
        {

        }
        #region private methods and functions

        /// <summary>
        /// Resumes media that were not user-paused when the page becomes visible, and pauses
        /// everything, including video, when it is hidden.
        /// </summary>
        private void Current_VisibilityChanged(object sender, Windows.UI.Core.VisibilityChangedEventArgs e)
        {
            PlayPausedAudio(e.Visible, false);
        }

        /// <summary>
        /// Shows the loading indicator while an autoplay media opens; the Playing state hides it
        /// again.
        /// </summary>
        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (MediaCollection[MediaPlayer.Name].mediaProperties.autoplay != null && MediaCollection[MediaPlayer.Name].mediaProperties.autoplay == true)
            {
                LoadingProgress(true);
            }
            SDKUtility.LogDebug(string.Format("MediaOpened. Id:[{0}]", (sender as MediaElement).Name));
        }


        /// <summary>
        /// A failure for an id that is not registered only logs. For a registered one, playback is
        /// marked stopped, the tracker stops, and OnMediaFailed tells listeners to remove the
        /// media.
        /// </summary>
        private void MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            SDKUtility.LogDebug(string.Format("MediaFailed. Media:[{0}] Description:[{1}]", (sender as MediaElement).Name,  e.ErrorException.Message ));
            
            if(!MediaCollection.ContainsKey((sender as MediaElement).Name))
            {
                return;
            }
            MediaCollection[(sender as MediaElement).Name].IsPlaying = false;
            StopMediaTracker();
            short MediaEventErrorCode = MEDIA_UNKNOWN_ERROR;
            // Message text decides the code: containing "0xC00D36C4" gives 4, starting with "3100"
            // gives 2, starting with "3101" gives 1, and anything else gives -1.
            if (e.ErrorException.Message.Contains("0xC00D36C4"))
            {
                MediaEventErrorCode = MEDIA_TYPE_NOT_SUPPORTED;
            }
            else if (e.ErrorException.Message.StartsWith("3100"))
            {
                MediaEventErrorCode = MEDIA_NETWORK_ERROR;
            }
            else if (e.ErrorException.Message.StartsWith("3101"))
            {
                MediaEventErrorCode = MEDIA_ABORTED;
            }
            // Media failed due to some reason. Set the finished flag as true so that same Media won't be played again. 
            MediaCollection[(sender as MediaElement).Name].LastErroredOut = true;
            if (OnMediaFailed != null)
                OnMediaFailed(new IMMediaEventArgs { Action = "error", Id = (sender as MediaElement).Name, e = (RoutedEventArgs)null, expRoutedEvent = e, ErrorCode = MediaEventErrorCode,  ShouldMediaRemoved = true });

        }

        /// <summary>
        /// Order matters: flags and tracker are cleared first, ManageMediaEnded may restart a
        /// looping media, and only then do listeners get "ended".
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaCollection[(sender as MediaElement).Name].IsPlaying = false;
            StopMediaTracker();
            SDKUtility.LogDebug(string.Format("MediaEnded. Id:[{0}]", (sender as MediaElement).Name));
            ManageMediaEnded((sender as MediaElement).Name);

            if (OnMediaEnded != null)
                OnMediaEnded(new IMMediaEventArgs { Action = "ended", Id = (sender as MediaElement).Name, e = e, expRoutedEvent = null });
        }
        /// <summary>
        /// The loop test compares stopStyle exactly to "normal", letter case included, while the
        /// "exit" test ignores case. Media that do not loop end with the control bar shown so the
        /// user can replay.
        /// </summary>
        private void ManageMediaEnded(string id)
        {
            LoadingProgress(false);
            Reset();
            if (MediaCollection[id].mediaProperties.stopStyle.Equals("normal") && MediaCollection[id].mediaProperties.loop == true)
            {
                UpdateControlIcon("pause");
                MediaPlayer.Play();
                MediaCollection[id].IsPlaying = true;
            }
            else
            {
                if (MediaCollection[id].mediaProperties.stopStyle.ToLower().Equals("exit"))
                {
                    this.MediaLayoutRoot.Visibility = System.Windows.Visibility.Collapsed;
                    RemoveFullScreenMedia();
                }
                ShowMediaControlBar();
            }
        }
        private void LoadingProgress(bool shouldShow)
        {
            if (shouldShow)
            {
                stkProgress.Visibility = Visibility.Visible;
            }
            else
            {
                stkProgress.Visibility = Visibility.Collapsed;
            }
        }

        
        /// <summary>
        /// Entering Playing raises OnMediaOpened with "play", on a resume as well as the first
        /// start. It also sets the slider maximum and starts the tracker. Paused raises
        /// OnMediaPaused. Opening shows the loader for autoplay media. Closed stops the tracker and
        /// hides the loader.
        /// </summary>
        private void MediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            
            SDKUtility.LogDebug(string.Format(" Media CurrentStateChanged :[{0}] CurrentState:[{1}] Natural Duration: [{2}]", (sender as MediaElement).Name, (sender as MediaElement).CurrentState.ToString(), (sender as MediaElement).NaturalDuration));
            if ((sender as MediaElement).CurrentState == MediaElementState.Playing)
            {
                LoadingProgress(false);
                mediaProgress.Maximum = MediaPlayer.NaturalDuration.TimeSpan.TotalSeconds;
                MediaCollection[(sender as MediaElement).Name].IsPlaying = true;
                if (OnMediaOpened != null)
                    OnMediaOpened(new IMMediaEventArgs { Action = "play", Id = (sender as MediaElement).Name, e = e, expRoutedEvent = null });
                if (IsMediaRegistered((sender as MediaElement).Name))
                {
                    StartMediaTracker();
                }
            }
            else if ((sender as MediaElement).CurrentState == MediaElementState.Paused)
            {
                if (OnMediaPaused != null)
                    OnMediaPaused(new IMMediaEventArgs { Action = "pause", Id = (sender as MediaElement).Name, e = (RoutedEventArgs)null, expRoutedEvent = null });
            }
            else if ((sender as MediaElement).CurrentState == MediaElementState.Opening)
            {
                if (MediaCollection[(sender as MediaElement).Name].mediaProperties.autoplay != null && MediaCollection[(sender as MediaElement).Name].mediaProperties.autoplay == true)
                {
                    LoadingProgress(true);
                }
            }
            else if ((sender as MediaElement).CurrentState == MediaElementState.Closed)
            {
                StopMediaTracker();
                LoadingProgress(false);
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// The inline size comes from the width and height properties, not from the stored video
        /// size, and ResizeWidth then fits the slider.
        /// </summary>
        internal void Resize()
        {
            if (isFullScreen)
            {

                this.MediaLayoutRoot.Height = fullScreenHeight;
                this.MediaLayoutRoot.Width = fullScreenWidth;
            }
            else
            {
                this.MediaLayoutRoot.Height = height;
                this.MediaLayoutRoot.Width = width;
            }
            ResizeWidth();
        }
        /// <summary>
        /// When the call has no URL, it is an update of a registered video, so missing position and
        /// size values come from the stored properties and the start and stop styles carry over. A
        /// call with a URL keeps a stored full-screen style. Anything still missing afterwards
        /// defaults to 0,0 and 300x300.
        /// </summary>
        internal void UpdateMediaProps(VideoProperties videoProp)
        {
            if (IsMediaRegistered(videoProp.id))
            {
                if (MediaCollection[videoProp.id].MediaType == Constants.VIDEO_MEDIA)
                {
                    var vs = MediaCollection[videoProp.id].mediaProperties as VideoProperties;
                    if (string.IsNullOrEmpty(videoProp.url))
                    {
                        if (!videoProp.top.HasValue)
                        {
                            topLeftUpdated = false;
                            videoProp.top = vs.top;
                        }
                        if (!videoProp.left.HasValue)
                        {
                            topLeftUpdated = false;
                            videoProp.left = vs.left;
                        }
                        if (!videoProp.height.HasValue)
                        {
                            // Example: a stored 320x240 video updated with no height gets 240
                            // here, and the flag makes the next Play keep the stored size.
                            heightWidthupdated = false;
                            videoProp.height = vs.height;
                        }
                        if (!videoProp.width.HasValue)
                        {
                            heightWidthupdated = false;
                            videoProp.width = vs.width;
                        }
                        videoProp.startStyle = vs.startStyle;
                        videoProp.stopStyle = vs.stopStyle;
                    }
                    else
                    {
                        if (vs.startStyle.ToLower().Equals("fullscreen"))
                        {
                            videoProp.startStyle = "fullscreen";
                        }
                    }

                }
            }
            if (!videoProp.top.HasValue)
            {
                topLeftUpdated = false;
                videoProp.top = 0;
            }
            if (!videoProp.left.HasValue)
            {
                topLeftUpdated = false;
                videoProp.left = 0;
            }
            if (!videoProp.height.HasValue)
            {
                heightWidthupdated = false;
                videoProp.height = 300;
            }
            if (!videoProp.width.HasValue)
            {
                heightWidthupdated = false;
                videoProp.width = 300;
            }
        }
        /// <summary>
        /// A layout 241 px wide or less gets a 1 px slider and smaller mask and inner panels; a
        /// wider one gets its width minus 241, so 480 gives 239. A zero height becomes 100.
        /// </summary>
        private void ResizeWidth()
        {
            if (MediaLayoutRoot.Width <= 241)
            {
                mediaProgress.Width = 1;
                stkMask.Height = 30;
                stkInner.Height = 40;
            }
            else
            {
                mediaProgress.Width = MediaLayoutRoot.Width - 241;
            }
            if (MediaLayoutRoot.Height == 0)
            {
                MediaLayoutRoot.Height = 100;
            }
        }

        /// <summary>
        /// An empty id allows controls. A video hides them only when its controls property is
        /// false, and audio always allows them.
        /// </summary>
        private bool CanShowMediaControlBar(string id)
        {
            bool shouldShowControls = true;

            if (string.IsNullOrEmpty(id))
                return true;

            if (MediaCollection[id].mediaProperties as VideoProperties != null)
            {
                if ((MediaCollection[id].mediaProperties as VideoProperties).controls == false)
                {
                    shouldShowControls = false;
                }
            }
            return shouldShowControls;
        }
        /// <summary>
        /// "resize" in any letter case shows the resize icon; any other name shows the collapse
        /// icon.
        /// </summary>
        private void UpdateExpandCollapseImage(string imageName)
        {
            if (imageName.ToLower().Equals("resize"))
            {
                collapse.Visibility = System.Windows.Visibility.Collapsed;
                resize.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                resize.Visibility = System.Windows.Visibility.Collapsed;
                collapse.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Same layout rules as MakeFullScreen, except that the play button margin is left alone.
        /// In the inline case the expand icon is set to "resize".
        /// </summary>
        public void ManageSize(string id)
        {
            if (!MediaCollection.ContainsKey(id))
                return;
            if (MediaCollection[id].mediaProperties.startStyle.ToLower().Equals("fullscreen"))
            {
                this.MediaLayoutRoot.Visibility = Visibility.Visible;
                this.MediaLayoutRoot.Height = fullScreenHeight;
                this.MediaLayoutRoot.Width = fullScreenWidth;
                this.isFullScreen = true;
                this.isInline = false;
                this.fullScreenMediaId = id;
                this.resize.Visibility = Visibility.Collapsed;
                mediaProgress.Width = MediaLayoutRoot.Width - controlsWidth;
            }
            else if (MediaCollection[id].mediaProperties.startStyle.ToLower().Equals("normal") && (MediaCollection[id].MediaType == Constants.VIDEO_MEDIA))
            {
                this.MediaLayoutRoot.Visibility = Visibility.Visible;
                Double? height = (MediaCollection[id].mediaProperties as VideoProperties).height;
                Double? width = (MediaCollection[id].mediaProperties as VideoProperties).width;
                this.MediaLayoutRoot.Height = height.Value;
                this.MediaLayoutRoot.Width = width.Value;
                UpdateExpandCollapseImage("resize");
                this.resize.Visibility = Visibility.Visible;
                MediaLayoutRoot.Visibility = Visibility.Visible;
                this.fullScreenMediaId = id;
                this.isInline = true;
                this.isFullScreen = false;
                mediaProgress.Width = MediaLayoutRoot.Width - controlsWidth;
            }
        }
        #endregion
        #endregion
    }
}
