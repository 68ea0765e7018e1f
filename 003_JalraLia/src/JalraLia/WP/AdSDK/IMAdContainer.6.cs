/*
 * Routes a rich-media ad's audio and video commands to an IMMediaPlayer held inside this grid or
 * the expandable popup, and reports the player's events back as MRAID events. A play request
 * creates the player and its StackPanel if needed (AddMediaControl) and wires its events once
 * (SubScribeToMediaEvents). It then fills in defaults for the media properties, plays, and
 * positions the player. Pause, seek, mute, volume, show, hide and close commands are passed on
 * only once the player exists. Full-screen toggles resize the player, and for expandable ads also
 * the popup grid. RemoveMediaPlayer undoes AddMediaControl and clears both flags, so a later play
 * builds a fresh player.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

namespace JalraLia.WP.AdSDK
{
	internal partial class IMAdContainer : Grid
	{
		internal static int engagementLevel = 0;
		private static int IMBrowserActivityCount = 0;
		private static object ctaGuard = new object();
		private static Queue<CTADetails> ctaQueue = new Queue<CTADetails>();
		private static bool isQueingPopupOpened = false;

		/// <summary>
		/// Each call adds another subscription, so calling this twice makes page_BackKeyPress run
		/// twice per back key press.
		/// </summary>
		internal void SubscribePageBackKey()
		{
			page.BackKeyPress += page_BackKeyPress;
		}

		/// <summary>
		/// The leave-application event is raised first, then the url is handed to LauncherHelper
		/// with the "externalbrowser" mode.
		/// </summary>
		private async void OnOpenExternalCommand(string url)
		{
			RaiseLeaveApplicationEvent("OnOpenExternalCommand");
			LauncherHelper.LaunchCTA(url, "externalbrowser");
		}

		/// <summary>
		/// Unset fields get defaults: id "anonymous", autoplay true, and "normal" for both styles.
		/// The nulls are filled before the Contains checks so that ToLower never runs on null. The
		/// casts assume the object is an AudioProperties.
		/// </summary>
		private void ValidateAudioProps(ref MediaProperties aProps)
		{
			if ((aProps as AudioProperties).id == null)
			{
				(aProps as AudioProperties).id = "anonymous";
			}
			if ((aProps as AudioProperties).autoplay == null)
			{
				(aProps as AudioProperties).autoplay = true;
			}
			if ((aProps as AudioProperties).startStyle == null)
			{
				(aProps as AudioProperties).startStyle = "normal";
			}
			if ((aProps as AudioProperties).stopStyle == null)
			{
				(aProps as AudioProperties).stopStyle = "normal";
			}
			// The check ignores case but leaves the stored value as given. For example,
			// "FullScreen" is kept unchanged, while "popup" becomes "normal".
			string[] startStyle = new string[] { "normal", "fullscreen" };
			if (!startStyle.Contains((aProps as AudioProperties).startStyle.ToLower()))
			{
				(aProps as AudioProperties).startStyle = "normal";
			}
			string[] stopStyle = new string[] { "normal", "exit" };
			if (!stopStyle.Contains((aProps as AudioProperties).stopStyle.ToLower()))
			{
				(aProps as AudioProperties).stopStyle = "normal";
			}
		}

		/// <summary>
		/// This does the same defaulting as for audio, with three differences: audio defaults to
		/// "unmuted", controls to true, and stopStyle both defaults and falls back to "exit" rather
		/// than "normal".
		/// </summary>
		private void ValidateVideoProps(ref VideoProperties props)
		{
			if (props.id == null)
			{
				props.id = "anonymous";
			}
			if (props.audio == null)
			{
				props.audio = "unmuted";
			}
			if (props.controls == null)
			{
				props.controls = true;
			}
			if (props.autoplay == null)
			{
				props.autoplay = true;
			}
			if (props.startStyle == null)
			{
				props.startStyle = "normal";
			}
			if (props.stopStyle == null)
			{
				props.stopStyle = "exit";
			}
			// The size check uses the videoProperties field, which OnPlayVideo assigns before
			// calling this method. A negative height or width, or one larger than the screen,
			// resets both to 300. For example, width 500 on a 480-wide screen gives 300 by 300
			// even when the height was valid.
			if ((videoProperties.height < 0) || (videoProperties.height > Helper.GetScreenSize().height) || (videoProperties.width < 0) || (videoProperties.width > Helper.GetScreenSize().width))
			{
				videoProperties.height = 300;
				videoProperties.width = 300;
			}
			string[] startStyle = new string[] { "normal", "fullscreen" };
			if (!startStyle.Contains(props.startStyle.ToLower()))
			{
				props.startStyle = "normal";
			}
			string[] stopStyle = new string[] { "normal", "exit" };
			if (!stopStyle.Contains(props.stopStyle.ToLower()))
			{
				props.stopStyle = "exit";
			}
		}

		/// <summary>
		/// Audio playback fills in defaults, creates and wires the player if needed, and switches
		/// an expandable ad to full screen before Play. The panel margin is zeroed so the player
		/// sits at the top-left. On failure, a "fullscreen" start removes the full-screen media
		/// first. The rethrow is a new Exception carrying only the message, so the original
		/// exception type and stack trace do not reach the caller.
		/// </summary>
		private void OnPlayAudio(MediaProperties audioProperties)
		{
			ValidateLaunch();
			ValidateAudioProps(ref audioProperties);
			AddMediaControl();
			SubScribeToMediaEvents();
			if(RichMediaAdType == RMAdType.EXPAND)
				TogglingToFullScreen();
			try
			{
				imMediaPlayer.Play(audioProperties.url, audioProperties);
				MP.Margin = new Thickness(0, 0, 0, 0);
			}
			catch (Exception e)
			{
				if(audioProperties.startStyle.ToLower().Equals("fullscreen"))
					imMediaPlayer.RemoveFullScreenMedia();
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		/// Pause, seek, mute, unmute and volume commands do nothing until AddMediaControl has set
		/// isMediaPlayerAdded.
		/// </summary>
		private void OnPauseAudio(String id)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.Pause(id);
			}
		}

		private void OnSeekAudio(SeekProperties seekProps)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.Seek(seekProps);
			}
		}

		private void OnMuteAudio(String id)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.MuteMedia(id);
			}
		}

		private void OnUnMuteAudio(String id)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.UnMuteMedia(id);
			}
		}

		private void OnSetAudioVolume(VolumeProperty VolumeProps)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.SetMediaVolume(VolumeProps);
			}
		}

		/// <summary>
		/// Video plays only when CanPlayMedia allows it. Otherwise no player is created, and a
		/// GenericError with action "playVideo" is reported through OnMediaFailed. The properties
		/// go into the field before they are validated, because ValidateVideoProps,
		/// ManageInlinePositionAtLaunch and the full-screen toggle handlers all read the field.
		/// </summary>
		private void OnPlayVideo(VideoProperties videoProperties)
		{
			if(CanPlayMedia())
			{
				AddMediaControl();
				SubScribeToMediaEvents();
				this.videoProperties = videoProperties;
				ValidateVideoProps(ref videoProperties);
				// The player receives the defaulted properties before Play. ManageSize and
				// ManageInlinePositionAtLaunch then size and place it according to its start
				// style.
				imMediaPlayer.UpdateMediaProps(this.videoProperties);
				try
				{
					imMediaPlayer.Play(this.videoProperties.url, this.videoProperties);
					imMediaPlayer.ManageSize(videoProperties.id);
					ManageInlinePositionAtLaunch();
				}
				catch (Exception e)
				{
					// Full-screen media is removed only if the id was registered with the player
					// before the failure.
					if(imMediaPlayer.IsMediaRegistered(this.videoProperties.id))
					{
						if(this.videoProperties.startStyle.ToLower().Equals("fullscreen"))
							imMediaPlayer.RemoveFullScreenMedia();
					}
					throw new Exception(e.Message);
				}
			}
			else
			{
				// OnMediaFailed checks for the "GenericError" id to raise a GenericError event
				// instead of MediaFailed.
				IMMediaEventArgs lArgs = new IMMediaEventArgs();
				lArgs.Action = "playVideo";
				lArgs.Id = "GenericError";
				lArgs.e = null;
				lArgs.ErrorDescription = "Unable to play media when Ad is in Default state.";
				OnMediaFailed(lArgs);
			}
		}

		private void OnPauseVideo(String id)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.Pause(id);
			}
		}

		/// <summary>
		/// Closing stops playback, hides the player, unregisters the id and clears the full-screen
		/// flag. The player and its panel stay in the visual tree; only RemoveMediaPlayer takes
		/// them out.
		/// </summary>
		private void OnCloseVideo(String id)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.Stop();
				imMediaPlayer.ShowHide(false);
				imMediaPlayer.RemoveMedia(id);
				imMediaPlayer.isFullScreen = false;
			}
		}

		private void OnHideVideo(String id)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.HideVideo(id);
			}
		}

		private void OnShowVideo(String id)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.ShowVideo(id);
			}
		}

		private void OnSeekVideo(SeekProperties seekProps)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.Seek(seekProps);
			}
		}

		private void OnMuteVideo(String id)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.MuteMedia(id);
			}
		}

		private void OnUnMuteVideo(String id)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.UnMuteMedia(id);
			}
		}

		private void OnSetVideoVolume(VolumeProperty volProps)
		{
			if (isMediaPlayerAdded)
			{
				imMediaPlayer.SetMediaVolume(volProps);
			}
		}

		private void ValidateLaunch()
		{
		}

		/// <summary>
		/// The player and its top-left StackPanel are created once, and later calls do nothing
		/// while imMediaPlayer is set. An expandable ad's panel goes into the popup grid, with its
		/// full-screen size taken from the screen's actual size. Every other ad type's panel goes
		/// into this grid and uses this grid's size. The name "MP" lets imMedia_OnToggleFullScreen
		/// find the panel in the popup grid.
		/// </summary>
		private void AddMediaControl()
		{
			if (imMediaPlayer == null)
			{
				imMediaPlayer = new IMMediaPlayer();
				MP = new StackPanel();
				MP.VerticalAlignment = VerticalAlignment.Top;
				MP.HorizontalAlignment = HorizontalAlignment.Left;
				MP.Name = "MP";
				imMediaPlayer.Name = "IMPlayer";
				MP.Children.Add(imMediaPlayer);
				if (RichMediaAdType == RMAdType.EXPAND)
				{
					imMediaPlayer.fullScreenHeight = Helper.GetScreenSize().actualHeight;
					imMediaPlayer.fullScreenWidth = Helper.GetScreenSize().actualWidth;
					expandablePopUp.GridContainer.Children.Add(MP);
				}
				else
				{
					imMediaPlayer.fullScreenHeight = this.Height;
					imMediaPlayer.fullScreenWidth = this.Width;
					this.Children.Add(MP);
				}
				// This flag gates every command passed on to the player in this class.
				isMediaPlayerAdded = true;
			}
		}

		/// <summary>
		/// This makes sure the player exists, then hooks its eight events. isMediaEventSubscribed
		/// keeps repeated play calls from adding duplicate handlers.
		/// </summary>
		private void SubScribeToMediaEvents()
		{
			AddMediaControl();
			if (!isMediaEventSubscribed)
			{
				imMediaPlayer.OnMediaOpened += OnMediaOpened;
				imMediaPlayer.OnMediaEnded += OnMediaEnded;
				imMediaPlayer.OnMediaPaused += OnMediaPaused;
				imMediaPlayer.OnMediaFailed += OnMediaFailed;
				imMediaPlayer.OnMediaMuted += OnMediaMuted;
				imMediaPlayer.OnMediaUnMuted += OnMediaUnMuted;
				imMediaPlayer.OnMediaTimeUpdate += OnMediaTimeUpdate;
				imMediaPlayer.OnToggleFullScreen += imMedia_OnToggleFullScreen;
				isMediaEventSubscribed = true;
			}
		}

		/// <summary>
		/// Stops playback and detaches the player and its panel, then clears the references and
		/// both flags so that the next AddMediaControl and SubScribeToMediaEvents start over.
		/// RichMediaAdType must be the same as when the panel was added, or Remove looks in the
		/// other grid.
		/// </summary>
		private void RemoveMediaPlayer()
		{
			if (imMediaPlayer != null)
			{
				imMediaPlayer.Stop();
				MP.Children.Remove(imMediaPlayer);
				// The panel is detached from the grid AddMediaControl put it in: the popup grid for
				// an expandable ad, this grid for every other type.
				if (RichMediaAdType == RMAdType.EXPAND)
				{
                    expandablePopUp.GridContainer.Children.Remove(MP);
				}
				else
				{
					this.Children.Remove(MP);
				}

				MP = null;
				imMediaPlayer = null;
				isMediaPlayerAdded = false;
				isMediaEventSubscribed = false;
			}
		}

		/// <summary>
		/// Playback progress is reported as a TimeUpdate event carrying id, currentTime and
		/// duration as strings. Like every media event here, it is raised with state Loading,
		/// inline placement, zero and empty strings.
		/// </summary>
		public void OnMediaTimeUpdate(IMMediaTimeUpdateEventArgs imMediaEventArgs)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("id", imMediaEventArgs.Id);
			args.Add("currentTime", imMediaEventArgs.CurrentTime.ToString());
			args.Add("duration", imMediaEventArgs.Duration.ToString());
			this.RaiseMraidEvent(EventType.TimeUpdate, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
		}


		/// <summary>
		/// For an expandable ad, entering full screen zeroes the margin of the panel found by name
		/// and grows the popup. Leaving full screen restores the inline layout and lets the player
		/// size itself by id. An interstitial's player is sized to the screen, or back to the
		/// video's own size and position, and then resized. Any other ad type ignores the toggle.
		/// </summary>
		private void imMedia_OnToggleFullScreen(bool IsFullScreen)
		{
			if(RichMediaAdType == RMAdType.EXPAND)
			{
				StackPanel MP = expandablePopUp.GridContainer.FindName("MP") as StackPanel;
				if (IsFullScreen)
				{
					MP.Margin = new Thickness(0, 0, 0, 0);
					TogglingToFullScreen();
				}
				else
				{
					TogglingToInline();
					imMediaPlayer.ManageSize(videoProperties.id);
				}
			}
			else if (RichMediaAdType == RMAdType.INTERSTITIAL_AD)
			{
				if (IsFullScreen)
				{
					MP.Margin = new Thickness(0, 0, 0, 0);
					imMediaPlayer.height = Helper.GetScreenSize().height;
					imMediaPlayer.width = Helper.GetScreenSize().width;
				}
				else
				{
					ManageInlinePositionAtLaunch();
					imMediaPlayer.height = Convert.ToInt32(videoProperties.height);
					imMediaPlayer.width = Convert.ToInt32(videoProperties.width);
				}
				imMediaPlayer.Resize();
			}
		}

		/// <summary>
		/// With orientation locked, full screen happens only when the lock is "portrait" and the
		/// device is portrait-up or reports None. Unlocked, the player is always made full screen,
		/// but the popup is moved only in portrait. A top offset of 32 keeps the popup below a
		/// visible system tray. In every case the close button is collapsed.
		/// </summary>
		private void TogglingToFullScreen()
		{
			#region OLD_BEHAVIOUR
			if(ExpandProperties.lockOrientation)
					{
						if ((ExpandProperties.orientation.ToLower().Equals("portrait")) && ((Helper.GetScreenSize().currentOrientation == PageOrientation.PortraitUp) || (Helper.GetScreenSize().currentOrientation == PageOrientation.None)))
						{
							MakeMediaPlayerFullScreen();
							if (SystemTray.IsVisible)
								Canvas.SetTop(expandablePopUp.GridContainer, 32);
							else
								Canvas.SetTop(expandablePopUp.GridContainer, 0);
							Canvas.SetLeft(expandablePopUp.GridContainer, 0);
						}
					}
					else
					{
						MakeMediaPlayerFullScreen();
						if ((Helper.GetScreenSize().currentOrientation == PageOrientation.PortraitUp) || (Helper.GetScreenSize().currentOrientation == PageOrientation.None))
						{
							if (SystemTray.IsVisible)
								Canvas.SetTop(expandablePopUp.GridContainer, 32);
							else
								Canvas.SetTop(expandablePopUp.GridContainer, 0);
							Canvas.SetLeft(expandablePopUp.GridContainer, 0);
						}
					}
					#endregion

			closeButton.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// The popup grid and the player, including the player's full-screen dimensions, take the
		/// screen's actual size. Resize makes the player apply them.
		/// </summary>
		private void MakeMediaPlayerFullScreen()
		{
			expandablePopUp.GridContainer.Height = Helper.GetScreenSize().actualHeight;
			expandablePopUp.GridContainer.Width = Helper.GetScreenSize().actualWidth;
			imMediaPlayer.height = Helper.GetScreenSize().actualHeight;
			imMediaPlayer.width = Helper.GetScreenSize().actualWidth;
			imMediaPlayer.fullScreenWidth = Helper.GetScreenSize().actualWidth;
			imMediaPlayer.fullScreenHeight = Helper.GetScreenSize().actualHeight;
			imMediaPlayer.Resize();
		}

		/// <summary>
		/// Reverses TogglingToFullScreen. The player returns to the video's size, the popup grid to
		/// this grid's size, and in portrait the popup to its stored portrait coordinates. The
		/// panel is offset by the video's left and top. Without videoProperties, the player size
		/// and the margin are left as they are.
		/// </summary>
		private void TogglingToInline()
		{
			if (videoProperties != null)
			{
				imMediaPlayer.height = Convert.ToInt32(videoProperties.height);
				imMediaPlayer.width = Convert.ToInt32(videoProperties.width);
				//Resize the player because we have new dimensions
				imMediaPlayer.Resize();
			}

			// Only an expandable ad's player sits in the popup grid (see AddMediaControl).
			if (RichMediaAdType == RMAdType.EXPAND)
			{
				expandablePopUp.GridContainer.Height = this.Height;
				expandablePopUp.GridContainer.Width = this.Width;
			}

			if (RichMediaAdType == RMAdType.EXPAND && (ExpandProperties.orientation.ToLower().Equals("portrait") || !ExpandProperties.lockOrientation))
			{
				if ((Helper.GetScreenSize().currentOrientation == PageOrientation.PortraitUp) || (Helper.GetScreenSize().currentOrientation == PageOrientation.None))
				{
					Canvas.SetLeft(expandablePopUp.GridContainer, expandablePopUp.portraitAdCoordinates.X);
					Canvas.SetTop(expandablePopUp.GridContainer, expandablePopUp.portraitAdCoordinates.Y);
				}
			}

			if(videoProperties != null)
				MP.Margin = new Thickness(Convert.ToInt32(videoProperties.left), Convert.ToInt32(videoProperties.top), 0, 0);
			ShowHideCloseButton();
		}

		#region MediaEvents

		/// <summary>
		/// Play, pause and end events carry the player's action as "type", plus the media id.
		/// </summary>
		public void OnMediaOpened(IMMediaEventArgs imMediaEventArgs)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", imMediaEventArgs.Action);
			args.Add("id", imMediaEventArgs.Id);
			this.RaiseMraidEvent(EventType.Play, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
		}

		public void OnMediaPaused(IMMediaEventArgs imMediaEventArgs)
		{

			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", imMediaEventArgs.Action);
			args.Add("id", imMediaEventArgs.Id);
			this.RaiseMraidEvent(EventType.Pause, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
		}

		/// <summary>
		/// Mute and unmute both report type "volumechange" with the current volume. Only the exact
		/// action "muteAudio" (or "unMuteAudio") raises the audio event; any other action raises
		/// the video one.
		/// </summary>
		public void OnMediaMuted(IMMediaVolumeChangeEventArgs imMediaEventArgs)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("id", imMediaEventArgs.Id);
			args.Add("type", "volumechange");
			args.Add("volume", imMediaEventArgs.Volume.ToString());
			if (imMediaEventArgs.Action == "muteAudio")
			{
				this.RaiseMraidEvent(EventType.AudioVolumeChange, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
			}
			else
			{
				this.RaiseMraidEvent(EventType.VideoVolumeChange, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
			}
		}

		public void OnMediaUnMuted(IMMediaVolumeChangeEventArgs imMediaEventArgs)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args.Add("type", "volumechange");
			args.Add("id", imMediaEventArgs.Id);
			args.Add("volume", imMediaEventArgs.Volume.ToString());
			if (imMediaEventArgs.Action == "unMuteAudio")
			{
				this.RaiseMraidEvent(EventType.AudioVolumeChange, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
			}
			else
			{
				this.RaiseMraidEvent(EventType.VideoVolumeChange, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
			}
		}

		private void OnMediaEnded(IMMediaEventArgs imMediaEventArgs)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			args = new Dictionary<string, string>();
			args.Add("type", imMediaEventArgs.Action);
			args.Add("id", imMediaEventArgs.Id);
			this.RaiseMraidEvent(EventType.Ended, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
		}

		/// <summary>
		/// When the player marks the media for removal, it is unregistered and hidden before the
		/// event is raised. A "GenericError" id raises GenericError with message and action; any
		/// other id raises MediaFailed with id and error code.
		/// </summary>
		private void OnMediaFailed(IMMediaEventArgs imMediaEventArgs)
		{
			Dictionary<string, string> args = new Dictionary<string, string>();
			if (imMediaEventArgs.ShouldMediaRemoved)
			{
				imMediaPlayer.RemoveMedia(imMediaEventArgs.Id);
				imMediaPlayer.ShowHide(false);
			}
			args = new Dictionary<string, string>();
			if (!imMediaEventArgs.Id.Equals("GenericError"))
			{
				args.Add("id", imMediaEventArgs.Id);
				args.Add("code", imMediaEventArgs.ErrorCode.ToString());
				this.RaiseMraidEvent(EventType.MediaFailed, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
			}
			else
			{
				args.Add("message", imMediaEventArgs.ErrorDescription);
				args.Add("action", imMediaEventArgs.Action);
				this.RaiseMraidEvent(EventType.GenericError, AdState.Loading, true, PlacementType.inline, 0, "", "",args);
			}
		}

		/// <summary>
		/// A "fullscreen" start zeroes the panel margin and runs TogglingToFullScreen for every ad
		/// type except interstitial, so an interstitial's player keeps its current size here. Any
		/// other start style places the panel at the video's left and top and sizes the player to
		/// the video's height and width. Resize runs in both cases.
		/// </summary>
		private void ManageInlinePositionAtLaunch()
		{
			if (videoProperties.startStyle.ToLower().Equals("fullscreen"))
			{
				MP.Margin = new Thickness(0, 0, 0, 0);
				if (RichMediaAdType != RMAdType.INTERSTITIAL_AD)
					TogglingToFullScreen();
			}
			else
			{
				MP.Margin = new Thickness(Convert.ToInt32(videoProperties.left), Convert.ToInt32(videoProperties.top), 0, 0);
				imMediaPlayer.height = Convert.ToInt32(videoProperties.height);
				imMediaPlayer.width = Convert.ToInt32(videoProperties.width);
			}
			imMediaPlayer.Resize();
		}

		#endregion
	}
}
