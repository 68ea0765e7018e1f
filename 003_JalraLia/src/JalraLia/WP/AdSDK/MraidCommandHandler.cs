/*
 * Receives '|'-delimited command strings sent by ad script running in a WebBrowser, routes each
 * one to a private handler chosen by its first piece, and passes the parsed arguments on as .NET
 * events for the hosting code to act on. HandleCommand splits the string and lowercases the first
 * piece to pick the handler. Each handler reads its arguments by position, deserializes JSON
 * pieces through Helper.JSONDeserialize where needed, checks ranges, and raises its event only
 * when someone has subscribed. When a handler fails because a piece is missing, the JSON is bad or
 * a range check fails, it logs the failure and, in every handler except Close and Log, reports it
 * to the page by evaluating a mraidview.fireErrorEvent call through InvokeJS. The only state kept
 * between calls is the set of event subscriptions.
 */
using System;
using JalraLia.WP.AdSDK;
using Microsoft.Phone.Controls;

namespace JalraLia.WP.AdSDK
{
    internal class MraidCommandHandler
    {
        /// <summary>
        /// Each event is raised synchronously inside its handler's try block. An exception thrown
        /// by a subscriber is therefore caught there and handled like a parsing failure: it is
        /// logged and, except for close, reported back to the page.
        /// </summary>
        public event Action<string> OnExpandCommand;
        public event Action OnCloseCommand;
        public event Action<ExpandProperties> OnSetExpandProperties;
        public event Action<string> OnOpenCommand;
        public event Action<bool> OnUseCustomClose;
        public event Action<string> OnAsyncPing;
        /// <summary>
        /// Receives pieces 2, 4 and 6 of the email command joined again with '|'. Pieces 1, 3 and 5
        /// are only written to the log.
        /// </summary>
        public event Action<string> OnSendMail;
        public event Action<MediaProperties> OnPlayAudio;
        public event Action<string> OnPauseAudio;
        public event Action<SeekProperties> OnSeekAudio;
        public event Action<string> OnMuteAudio;
        public event Action<string> OnUnMuteAudio;
        public event Action<VolumeProperty> OnSetAudioVolume;
        public event Action<VideoProperties> OnPlayVideo;
        public event Action<string> OnPauseVideo;
        public event Action<SeekProperties> OnSeekVideo;
        public event Action<string> OnMuteVideo;
        public event Action<string> OnUnMuteVideo;
        public event Action<VolumeProperty> OnSetVideoVolume;
        public event Action<string> OnShowVideo;
        public event Action<string> OnHideVideo;
        public event Action<string> OnCloseVideo;
        public event Action<string> OnOpenExternalCommand;
        /// <summary>
        /// Receives only piece 2 of the phone command; piece 1 is used only in the log line.
        /// </summary>
        public event Action<string> OnMakeCall;
        /// <summary>
        /// Receives pieces 2 and 4 of the sms command joined with '|'.
        /// </summary>
        public event Action<string> OnSendSMS;

        /// <summary>
        /// Prepares a value to sit inside a single-quoted JavaScript string literal. Backslashes
        /// are doubled first so that the backslashes added later for quotes and line breaks are not
        /// doubled again. For example, It's a\b becomes It's a\\b and then It\'s a\\b. Null or
        /// empty input gives an empty string.
        /// </summary>
        private static string EscapeJS(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private void PlayAudio(String[] commandParams, WebBrowser webView)
        {//playAudio|url|properties
            try
            {
                // Piece 2 holds the JSON properties, read as AudioProperties and used through
                // MediaProperties. Piece 1 is the URL and is assigned after deserialization, so it
                // replaces any url in the JSON. If there are fewer than three pieces, the index
                // throws and the failure is reported through the catch below.
                MediaProperties audioProperty = (MediaProperties)Helper.JSONDeserialize<AudioProperties>(commandParams[2]);
                SDKUtility.LogDebug(string.Format("PlayAudio id:[{0}] autoPlay:[{1}] loop:[{2}] startStyle:[{3}] stopStyle:[{4}]", audioProperty.id, audioProperty.autoplay.ToString(), audioProperty.loop.ToString(),
                                                                        audioProperty.startStyle, audioProperty.stopStyle));
                audioProperty.url = commandParams[1];
                if (OnPlayAudio != null)
                    OnPlayAudio(audioProperty);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("PlayAudio. Invalid playaudio props: [{0}]", ex.Message));
                // The exception text is escaped so that a quote or line break in the message
                // cannot end the eval'd string literal early.
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.playAudio')", EscapeJS(ex.Message)));
            }
        }

        private void PauseAudio(String[] commandParams, WebBrowser webView)
        {//pauseaudio|audioid
            try
            {
                // Split never yields null pieces, so this only turns an empty piece into an empty
                // id. For 'pauseaudio|' the id is empty. For a bare 'pauseaudio' with no second
                // piece, the index throws and the page receives an error event.
                string id = string.IsNullOrEmpty(commandParams[1]) ? string.Empty : commandParams[1];
                SDKUtility.LogDebug(string.Format("PauseAudio called. Id:[{0}]", id));
                if (OnPauseAudio != null)
                    OnPauseAudio(id);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("PauseAudio. Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.pauseAudio')", EscapeJS(ex.Message)));
            }
        }

        private void SeekAudio(String[] commandParams, WebBrowser webView)
        {//seekaudio|id|seektime
            try
            {
                // The id and the time both come from the JSON in piece 1; no other piece is read.
                SeekProperties audioSeetProps = (SeekProperties)Helper.JSONDeserialize<SeekProperties>(commandParams[1]);
                // Only a seek time of 0 passes. Any other value, such as 5, becomes an exception,
                // and its message is sent to the page as the error text.
                if (audioSeetProps.time != 0)
                    throw new Exception("Seek position value out of range. Accepted value is 0");
                SDKUtility.LogDebug(string.Format("SeekAudio Id:[{0}] seekPos:[{1}]", audioSeetProps.id, audioSeetProps.time));
                if (OnSeekAudio != null)
                    OnSeekAudio(audioSeetProps);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("SeekAudio. Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("mraidview.fireErrorEvent('{0}','mraidview.seekAudio')", EscapeJS(ex.Message)));
            }
        }

        private void MuteAudio(String[] commandParams, WebBrowser webView)
        {//muteaudio|id
            try
            {
                // As with the other id-only commands, a missing second piece throws and is
                // reported, while an empty one is passed on as an empty id.
                string id = string.IsNullOrEmpty(commandParams[1]) ? string.Empty : commandParams[1];
                SDKUtility.LogDebug(string.Format("MuteAudio Id:[{0}] ", id));
                if (OnMuteAudio != null)
                    OnMuteAudio(id);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("MuteAudio. Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.muteAudio')", EscapeJS(ex.Message)));
            }
        }

        private void UnMuteAudio(String[] commandParams, WebBrowser webView)
        {//unmuteaudio|audioprops
            try
            {
                // Piece 1 is forwarded as an id string without being parsed.
                string id = string.IsNullOrEmpty(commandParams[1]) ? string.Empty : commandParams[1];
                SDKUtility.LogDebug(string.Format("UnMuteAudio Id:[{0}] ", id));
                if (OnUnMuteAudio != null)
                    OnUnMuteAudio(id);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("UnMuteAudio. Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.unMuteAudio')", EscapeJS(ex.Message)));
            }
        }

        private void SetAudioVolume(String[] commandParams, WebBrowser webView)
        {//setaudiovolume|properties
            try
            {
                // The volume and id both come from the JSON in piece 1.
                VolumeProperty audioVolume = (VolumeProperty)Helper.JSONDeserialize<VolumeProperty>(commandParams[1]);
                SDKUtility.LogDebug(string.Format("MRaidJSCommandHandler::SetAudioVolume Called Id:[{0}] Volume: [{1}]", audioVolume.id, audioVolume.volume.ToString()));
                // The check runs after logging, so rejected values still appear in the debug log.
                // Both bounds are inclusive: 0 and 100 pass, while -1 or 101 throw and reach the
                // page as an error event.
                if (audioVolume.volume < 0 || audioVolume.volume > 100)
                    throw new Exception("Invalid audio volume value. Expected value between 0 and 100.");
                if (OnSetAudioVolume != null)
                    OnSetAudioVolume(audioVolume);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("SetAudioVolume: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.setAudioVolume')", EscapeJS(ex.Message)));
            }
        }

        private void CloseVideo(String[] commandParams, WebBrowser webView)
        {//closevideo|id
            try
            {
                // The id is forwarded as it is; no check is made that such a video exists.
                string id = string.IsNullOrEmpty(commandParams[1]) ? string.Empty : commandParams[1];
                SDKUtility.LogDebug(string.Format("MRaidJSCommandHandler::CloseVideo called. Id:[{0}] ", id));
                if (OnCloseVideo != null)
                    OnCloseVideo(id);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("CloseVideo. Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.closeVideo')", EscapeJS(ex.Message)));
            }
        }
        private void HideVideo(String[] commandParams, WebBrowser webView)
        {//hidevideo|id
            try
            {
                string id = string.IsNullOrEmpty(commandParams[1]) ? string.Empty : commandParams[1];
                SDKUtility.LogDebug(string.Format("HideVideo Id:[{0}] ", id));
                if (OnHideVideo != null)
                    OnHideVideo(id);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("HideVideo. Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.hideVideo')", EscapeJS(ex.Message)));
            }
        }

        private void ShowVideo(String[] commandParams, WebBrowser webView)
        {//showvideo|id
            try
            {
                string id = string.IsNullOrEmpty(commandParams[1]) ? string.Empty : commandParams[1];
                SDKUtility.LogDebug(string.Format("ShowVideo  Id:[{0}] ", id));
                if (OnShowVideo != null)
                    OnShowVideo(id);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("ShowVideo. Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.showVideo')", EscapeJS(ex.Message)));
            }
        }

        private void SetVideoVolume(String[] commandParams, WebBrowser webView)
        {//setvideovolume|properties
            try
            {
                // Same JSON shape and flow as SetAudioVolume, applied to video.
                VolumeProperty vidVolume = (VolumeProperty)Helper.JSONDeserialize<VolumeProperty>(commandParams[1]);
                SDKUtility.LogDebug(string.Format("SetVideoVolume Id:[{0}] Volume: [{1}]", vidVolume.id, vidVolume.volume.ToString()));
                // Inclusive 0–100 range: 100 passes, 101 is rejected with this message.
                if (vidVolume.volume < 0 || vidVolume.volume > 100)
                    throw new Exception("Video volume value out of Accepted range. Expected value is between 0 and 100");
                if (OnSetVideoVolume != null)
                    OnSetVideoVolume(vidVolume);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("SetVideoVolume [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.setVideoVolume')", EscapeJS(ex.Message)));
            }
        }

        private void UnMuteVideo(String[] commandParams, WebBrowser webView)
        {//unmutevideo|id
            try
            {
                string id = string.IsNullOrEmpty(commandParams[1]) ? string.Empty : commandParams[1];
                SDKUtility.LogDebug(string.Format("UnMuteVideo called. Id:[{0}] ", id));
                if (OnUnMuteVideo != null)
                    OnUnMuteVideo(id);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("UnMuteVideo. Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.unMuteVideo')", EscapeJS(ex.Message)));
            }

        }

        private void MuteVideo(String[] commandParams, WebBrowser webView)
        {//mutevideo|id
            try
            {
                string id = string.IsNullOrEmpty(commandParams[1]) ? string.Empty : commandParams[1];
                SDKUtility.LogDebug(string.Format("MuteVideo  Id:[{0}] ", id));
                if (OnMuteVideo != null)
                    OnMuteVideo(id);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("MuteVideo. Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.muteVideo')", EscapeJS(ex.Message)));
            }
        }

        private void SeekVideo(String[] commandParams, WebBrowser webView)
        {//seekvideo|properties
            try
            {
                // The id and seek time come from the JSON in piece 1.
                SeekProperties seekVidProps = (SeekProperties)Helper.JSONDeserialize<SeekProperties>(commandParams[1]);
                // The same rule as for audio: only a seek time of 0 is accepted.
                if (seekVidProps.time != 0)
                    throw new Exception("Seek position value out of range. Accepted value is 0");
                SDKUtility.LogDebug(string.Format("SeekVideo Id:[{0}] seekPos:[{1}]", seekVidProps.id, seekVidProps.time));
                if (OnSeekVideo != null)
                    OnSeekVideo(seekVidProps);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("SeekVideo. Exception: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("mraidview.fireErrorEvent('{0}','mraidview.seekVideo')", EscapeJS(ex.Message)));
            }
        }

        /// <summary>
        /// Expects 'pausevideo|id' and follows the same id-only flow as the other video commands.
        /// </summary>
        private void PauseVideo(String[] commandParams, WebBrowser webView)
        {
            try
            {
                string id = string.IsNullOrEmpty(commandParams[1]) ? string.Empty : commandParams[1];
                SDKUtility.LogDebug(string.Format("PauseVideo Id:[{0}]", id));
                if (OnPauseVideo != null)
                    OnPauseVideo(id);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("PauseVideo Invalid Id: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.pauseVideo')", EscapeJS(ex.Message)));
            }
        }

        private void PlayVideo(String[] commandParams, WebBrowser webView)
        {//playvideo|videourl|videoProps
            try
            {
                // Piece 2 is the JSON and piece 1 the URL. The URL is set after deserialization,
                // so it takes precedence over any url field in the JSON.
                VideoProperties videoProperty = (VideoProperties)Helper.JSONDeserialize<VideoProperties>(commandParams[2]);
                SDKUtility.LogDebug(string.Format("PlayVideo id:[{0}], audio:[{1}], autoPlay:[{2}], controls:[{3}], loop:[{4}], top:[{5}], left:[{6}], width:[{7}], height:[{8}], startStyle:[{9}], stopStyle:[{10}]", videoProperty.id, videoProperty.audio, videoProperty.autoplay.ToString(),
                                                                        videoProperty.controls, videoProperty.loop.ToString(), videoProperty.top, videoProperty.left, videoProperty.width, videoProperty.height,
                                                                        videoProperty.startStyle, videoProperty.stopStyle));
                videoProperty.url = commandParams[1];
                if (OnPlayVideo != null)
                    OnPlayVideo(videoProperty);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("PlayVideo. Invalid playVideo props: [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", String.Format("window.mraidview.fireErrorEvent('{0}','mraidview.playVideo')", EscapeJS(ex.Message)));
            }
        }


        /// <summary>
        /// Entry point for every command string coming from the page; it is the only public member
        /// that handlers hang off.
        /// </summary>
        public void HandleCommand(string jsCommand, WebBrowser webView)
        {
            // For example, 'PlayAudio|a.mp3|{...}' gives s[0] 'PlayAudio', s[1] 'a.mp3' and s[2]
            // the JSON. Each handler indexes into this array by position.
            string[] s = jsCommand.Split('|');
            // Lowercasing makes command names case-insensitive, so every case label below must be
            // written in lowercase to match.
            string jsCommmandText = s[0].ToLower();
            switch (jsCommmandText)
            {
                case "log":
                    Log(s);
                    break;
                case "expand":
                    Expand(s, webView);
                    break;
                case "close":
                    Close(s);
                    break;
                case "setexpandproperties":
                    SetExpandProperties(s, webView);
                    break;
                case "open":
                    Open(s, webView);
                    break;
                case "usecustomclose":
                    UseCustomClose(s, webView);
                    break;
                case "asyncping":
                    AsyncPing(s, webView);
                    break;
                case "email":
                    SendMail(s, webView);
                    break;
                case "playaudio":
                    PlayAudio(s, webView);
                    break;
                case "pauseaudio":
                    PauseAudio(s, webView);
                    break;
                case "seekaudio":
                    SeekAudio(s, webView);
                    break;
                case "muteaudio":
                    MuteAudio(s, webView);
                    break;
                case "unmuteaudio":
                    UnMuteAudio(s, webView);
                    break;
                case "setaudiovolume":
                    SetAudioVolume(s, webView);
                    break;
                case "playvideo":
                    PlayVideo(s, webView);
                    break;
                case "pausevideo":
                    PauseVideo(s, webView);
                    break;
                case "seekvideo":
                    SeekVideo(s, webView);
                    break;
                case "mutevideo":
                    MuteVideo(s, webView);
                    break;
                case "unmutevideo":
                    UnMuteVideo(s, webView);
                    break;
                case "setvideovolume":
                    SetVideoVolume(s, webView);
                    break;
                case "closevideo":
                    CloseVideo(s, webView);
                    break;
                case "hidevideo":
                    HideVideo(s, webView);
                    break;
                case "showvideo":
                    ShowVideo(s, webView);
                    break;
                case "openexternal":
                    OpenExternal(s, webView);
                    break;
                case "phone":
                    MakeCall(s, webView);
                    break;
                case "sms":
                    SendSMS(s, webView);
                    break;
                // Unrecognized commands are dropped silently: no log entry, no event and no error
                // sent to the page.
                default:
                    break;
            }
        }

        /// <summary>
        /// Piece 1 is optional here, unlike most handlers. When it is absent, subscribers receive
        /// an empty string rather than an error.
        /// </summary>
        private void Expand(String[] cmd, WebBrowser webView)
        {
            try
            {
                SDKUtility.LogDebug("Expand called");
                //expand|nativeproperties
                if (OnExpandCommand != null)
                {
                    // The length check keeps 'expand' without arguments from throwing. The string
                    // is passed on raw; parsing it is left to the subscriber.
                    if (cmd.Length > 1)
                        OnExpandCommand(cmd[1]);
                    else
                        OnExpandCommand(string.Empty);
                }

            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("Expand. Invalid Expand props: [{0}]", ex.Message));
                // Sends a fixed message instead of the exception text, so nothing needs escaping.
                this.InvokeJS(webView, "eval", "mraidview.fireErrorEvent('Not able to expand','mraidview.expand')");
            }
        }

        /// <summary>
        /// Takes no WebBrowser, so a failure here, including one thrown by a subscriber, is only
        /// logged and never reported to the page.
        /// </summary>
        private void Close(String[] msg)
        {
            try
            {
                SDKUtility.LogDebug("Close Ad");
                if (OnCloseCommand != null)
                    OnCloseCommand();

            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("Close Ad. Invalid Close props: [{0}]", ex.Message));
            }
        }

        /// <summary>
        /// The properties are deserialized and forwarded without any range checks in this method.
        /// </summary>
        private void SetExpandProperties(String[] commandParams, WebBrowser webView)
        {
            SDKUtility.LogDebug("SetExpandProperties");
            try
            {
                //setexpandproperties|expanditem
                ExpandProperties expandProperty = (ExpandProperties)Helper.JSONDeserialize<ExpandProperties>(commandParams[1]);
                if (OnSetExpandProperties != null)
                    OnSetExpandProperties(expandProperty);
            }
            catch (Exception ex)
            {
                // Logged at debug level, unlike the other handlers, which use LogError in their
                // catch blocks.
                SDKUtility.LogDebug("SetExpandProperties Error occured while serializing" + ex.Message);
                this.InvokeJS(webView, "eval", "mraidview.fireErrorEvent('Invalid setExapandProperties Properties','mraidview.setExpandProperties')");
            }

        }

        /// <summary>
        /// Forwards piece 1 unchanged. A missing piece causes the page to receive the fixed
        /// 'Invalid open Properties' error.
        /// </summary>
        private void Open(String[] commandParams, WebBrowser webView)
        {
            //open|iurl
            try
            {
                SDKUtility.LogDebug(string.Format("MRaid Open URL;[{0}]", commandParams[1]));
                if (OnOpenCommand != null)
                    OnOpenCommand(commandParams[1]);

            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("Mraid Open [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", "mraidview.fireErrorEvent('Invalid open Properties','mraidview.open')");
            }
        }

        private void UseCustomClose(String[] commandParams, WebBrowser webView)
        {
            //command,isCustomClose //Command = "useCustomClose", isCustomClose ="true/false"
            try
            {
                SDKUtility.LogDebug(string.Format("UseCustomClose  Value;[{0}]", commandParams[1]));
                // The initial true is always overwritten by TryParse, which sets false on failure.
                // The value is used only when parsing succeeds.
                Boolean blnIsCustomClose = true;
                // Boolean.TryParse ignores case and surrounding whitespace, so 'True' and ' false
                // ' parse, while '1' or 'yes' fall into the else branch.
                if (Boolean.TryParse(commandParams[1], out blnIsCustomClose))
                {
                    if (OnUseCustomClose != null)
                        OnUseCustomClose(blnIsCustomClose);
                }
                else
                {
                    SDKUtility.LogDebug("MraidCommandHandler::UseCustomClose: Invalid data received.. Boolean expected");
                    // A value that cannot be parsed is reported under the source name
                    // 'mraidview.customclose'. Exceptions use 'mraidview.useCustomClose', so the
                    // two failures can be told apart.
                    this.InvokeJS(webView, "eval", "mraidview.fireErrorEvent('Invalid data value. Boolean expected','mraidview.customclose')");
                }
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("MRaidCommandHandler::UseCustomClose [{0}]", ex.Message));
                this.InvokeJS(webView, "eval", "mraidview.fireErrorEvent('Invalid useCustomClose Properties','mraidview.useCustomClose')");
            }

        }

        private void AsyncPing(String[] commandParams, WebBrowser webView)
        {
            //command, url //Command = "asyncPing", url="http://...."
            try
            {
                // Piece 1 is forwarded as is; making the request is left to the subscriber.
                SDKUtility.LogDebug(string.Format("AsyncPing Url:{0}", commandParams[1]));
                if (OnAsyncPing != null)
                    OnAsyncPing(commandParams[1]);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("AsyncPing {0}", ex.Message));
                this.InvokeJS(webView, "eval", "mraidview.fireErrorEvent('Invalid asyncPing Properties ','mraidview.asyncPing')");
            }
        }

        private void SendMail(String[] commandParams, WebBrowser webView)
        {
            //command,bValue,to,sValue,subject,bValue,body //Commandc="sendMail",body="some body text"..
            try
            {
                // Reading pieces 1 to 6 here needs at least seven pieces. With fewer, this line
                // throws before the event is raised, and the page receives the error instead.
                SDKUtility.LogDebug(string.Format("MRaidCommandHandler::SendMail Called. {0}:[{1}], [{2}]:[{3}],  [{4}]:[{5}] ", commandParams[1], commandParams[2], commandParams[3], commandParams[4], commandParams[5], commandParams[6]));
                if (OnSendMail != null)
                    OnSendMail(commandParams[2] + "|" + commandParams[4] + "|" + commandParams[6]);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("SendMail {0}", ex.Message));
                this.InvokeJS(webView, "eval", "mraidview.fireErrorEvent('Invalid sendMail Properties','mraidview.sendMail')");
            }
        }

        /// <summary>
        /// Follows the same pattern as Open but raises a separate event, so subscribers can handle
        /// the two kinds of link differently.
        /// </summary>
        private void OpenExternal(String[] commandParams, WebBrowser webView)
        {
            //command,url//command=”openExternal”,url="..."
            try
            {
                SDKUtility.LogDebug(string.Format("OpenExternal. URL;{0}", commandParams[1]));
                if (OnOpenExternalCommand != null)
                    OnOpenExternalCommand(commandParams[1]);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("OpenExternal {0}", ex.Message));
                this.InvokeJS(webView, "eval", "mraidview.fireErrorEvent('Invalid openExternal Properties','mraidview.openExternal')");
            }
        }

        /// <summary>
        /// When jsFunction is "eval", param is the script text run inside the page. Failures are
        /// swallowed after logging, so an error report that cannot be delivered never escapes the
        /// catch block that called this.
        /// </summary>
        internal void InvokeJS(WebBrowser webView, string jsFunction, string param)
        {
            try
            {
                webView.InvokeScript(jsFunction, param);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError("MRaidJSCommandHandler::InvokeJS Exception" + ex.Message);
            }
        }

        /// <summary>
        /// Writes only piece 1 to the debug log and ignores any later pieces. There is no try block
        /// here, so a missing piece 1 throws out of HandleCommand.
        /// </summary>
        internal void Log(String[] message)    // Log|l033|messageBody
        {
            SDKUtility.LogDebug(message[1]);
        }

        private void MakeCall(String[] commandParams, WebBrowser webBrowser)
        {
            //phone|p={phoneNumber}
            try
            {
                // Needs at least three pieces. Piece 1 appears only in the log, and piece 2 is
                // what subscribers receive.
                SDKUtility.LogDebug(String.Format("MakeCall {0}:{1}", commandParams[1], commandParams[2]));
                if (OnMakeCall != null)
                    OnMakeCall(commandParams[2]);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("MakeCall {0}", ex.Message));
                this.InvokeJS(webBrowser, "eval", "mraidview.fireErrorEvent('Invalid makeCall Properties','mraidview.makeCall')");
            }
        }

        private void SendSMS(String[] commandParams, WebBrowser webBrowser)
        {
            //sms|p={ phoneNumber }|body={ messageBody }
            try
            {
                // Needs at least five pieces. Pieces 1 and 3 are only logged, and pieces 2 and 4
                // are forwarded joined with '|'.
                SDKUtility.LogDebug(String.Format("SendSMS  {0}:{1}, {2}:{3}", commandParams[1], commandParams[2],
                                                                commandParams[3], commandParams[4]));
                if (OnSendSMS != null)
                    OnSendSMS(commandParams[2] + "|" + commandParams[4]);
            }
            catch (Exception ex)
            {
                SDKUtility.LogError(string.Format("SendSMS {0}", ex.Message));
                // Uses the same fixed-message reporting as the other non-media commands, so the
                // exception text stays in the log only.
                this.InvokeJS(webBrowser, "eval", "mraidview.fireErrorEvent('Invalid sendSMS Properties','mraidview.sendSMS')");
            }
        }
    }
}
