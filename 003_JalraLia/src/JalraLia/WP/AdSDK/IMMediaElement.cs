using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// Holds the state of one ad media player: the MediaElement plus its current, paused, muted and
    /// hidden flags.
    /// </summary>
    class IMMediaElement
    {
        //Source
        public Uri Source { get; set; }

        // The reference to the name of the web player situated in the UI page
        public string Name { get; set; }

        // The volume to be set for the player
        public double Volume { get; set; }

        // The settings of the media
        public string settings { get; set; }

        // Properties of the ad media being played
        public MediaProperties mediaProperties { get; set; }

        // Type of media ad
        public short MediaType { get; set; }

        // Whether the last playback ended in an error
        public bool LastErroredOut { get; set; }

        // Mute
        public bool IsMute { get; set; }

        // Pause
        public bool IsPaused { get; set; }

        // IsHidden
        public bool IsHidden { get; set; }

        // The Media player
        public System.Windows.Controls.MediaElement MediaPlayer { get; set; }

        // Current
        public bool IsCurrent { get; set; }

        // IsPlaying
        public bool IsPlaying { get; set; }
    }

    /// <summary>
    /// On an error, expRoutedEvent is filled and e may be null, so handlers must check which one is
    /// set.
    /// </summary>
    class IMMediaEventArgs
    {
        // id
        public string Id { get; set; }
        // Action
        public string Action { get; set; }
        // e
        public RoutedEventArgs e { get; set; }
        // Set this instead of e when error occurs
        public ExceptionRoutedEventArgs expRoutedEvent { get; set; }
        // ErrorCode
        public Int16 ErrorCode { get; set; }

        public string ErrorDescription { get; set; }

        /// <summary>
        /// DefaultValue only tells designers and serializers the default. It does not set the
        /// property, which starts false as every bool does.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool ShouldMediaRemoved { get; set; }
    }

    /// <summary>
    /// Only the int fields are added here. Their unit is whatever the sender puts in them.
    /// </summary>
    class IMMediaTimeUpdateEventArgs : IMMediaEventArgs
    {
        public int CurrentTime { get; set; }
        public int Duration { get; set; }
    }

    class IMMediaVolumeChangeEventArgs : IMMediaEventArgs
    {
        public double Volume { get; set; }
        public bool IsMuted { get; set; }
    }

    /// <summary>
    /// Tells a user close apart from a programmatic one, and records the position reached at close.
    /// </summary>
    class IMMediaCloseEventArgs : IMMediaEventArgs
    {
        public bool ViaUserInteraAction { get; set; }
        public int CurrentTime { get; set; }
    }
}
