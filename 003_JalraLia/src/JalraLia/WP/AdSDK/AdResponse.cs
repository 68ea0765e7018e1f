/*
 * Plain data holders for the ad SDK. AdResponse carries the result of an ad request. The other
 * classes mirror payloads marked with data-contract attributes, so a DataContract serializer maps
 * them by member name or by the short names given. Constructors supply defaults for expand, audio
 * and video settings. DataContract serializers do not run constructors, so those defaults hold
 * only for instances built with new.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.Serialization;

namespace JalraLia.WP.AdSDK
{
    internal class AdResponse
    {
        //this field needs to be filled when JSAction mentions as Add to calendar
        public string ActionName { get; set; }

        public string ActionType { get; set; }

        public string AdHeight { get; set; }

        public string AdType { get; set; }

        public string AdWidth { get; set; }
        
        public string AdURL { get; set; }
        
        public string Data { get; set; }
        
        public AdResponseStatus AdResponseStatus { get; set; }

        public string ErrorDescription { get; set; }
    }

    class AnimationData
    {
        public IMAdAnimationType AdAnimationType { get; set; }
    }

    [DataContractAttribute]
    class AdTapData
    {
        /// <summary>
        /// The wire keys are the short names oX, oY, u and val, so a payload must use those rather
        /// than the property names.
        /// </summary>
        [DataMemberAttribute(Name = "oX")]
        public double TapOriginX { get; set; }

        [DataMemberAttribute(Name="oY")]
        public double TapOriginY { get; set; }

        [DataMemberAttribute(Name = "u")]
        public string AdURL { get; set; }

        [DataMemberAttribute(Name = "val")]
        public string SearchValue { get; set; }
    }

    [DataContractAttribute]
    class VolumeProperty
    {
        [DataMemberAttribute]
        public string id { get; set; }
        [DataMemberAttribute]
        public int volume { get; set; }
    }

    [DataContractAttribute]
    class SeekProperties
    {
        [DataMemberAttribute]
        public string id { get; set; }
        [DataMemberAttribute]
        public int time { get; set; }
    }

    [DataContractAttribute]
    class ExpandProperties
    {
        /// <summary>
        /// By default the ad does not supply its own close control, and orientation starts as
        /// "portrait"; height and width stay 0 until set.
        /// </summary>
        public ExpandProperties()
        {
            useCustomClose = false;
            orientation = "portrait";
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy, and every member is a double, bool or string, so
        /// setting a property on the copy leaves the original unchanged.
        /// </summary>
        internal ExpandProperties Clone()
        {
            return this.MemberwiseClone() as ExpandProperties;
        }
        [DataMemberAttribute]
        public double height { get; set; }

        [DataMemberAttribute]
        public double width { get; set; }

        [DataMemberAttribute]
        public bool useCustomClose { get; set; }

        [DataMemberAttribute]
        public bool isModal { get; set; }

        [DataMemberAttribute]
        public bool lockOrientation { get; set; }

        [DataMemberAttribute]
        public string orientation { get; set; }
    }

    [DataContractAttribute]
    class MediaProperties
    {
        [DataMemberAttribute]
        public string url { get; set; }
        [DataMemberAttribute]
        public string id { get; set; }
        /// <summary>
        /// Nullable so a payload can leave autoplay unset; both subclasses default it to true.
        /// </summary>
        [DataMemberAttribute]
        public bool? autoplay { get; set; }
        [DataMemberAttribute]
        public bool loop { get; set; }
        [DataMemberAttribute]
        public string startStyle { get; set; }
        [DataMemberAttribute]
        public string stopStyle { get; set; }
    }

    [DataContractAttribute]
    class AudioProperties : MediaProperties
    {
        /// <summary>
        /// Audio defaults are an empty id, autoplay on, no loop, and "normal" start and stop
        /// styles.
        /// </summary>
        public AudioProperties()
        {
            id = String.Empty;
            autoplay = true;
            loop = false;
            startStyle = "normal";
            stopStyle = "normal";
        }
    }

    [DataContractAttribute]
    class VideoProperties : MediaProperties
    {
        /// <summary>
        /// Video defaults are unmuted audio with controls shown, autoplay on and no loop, placed at
        /// 0,0 in a 200 by 200 area.
        /// </summary>
        public VideoProperties()
        {
            id = String.Empty;
            audio = "unmuted";
            autoplay = true;
            controls = true;
            loop = false;
            top = 0;
            left = 0;
            width = 200;
            height = 200;
            startStyle = "normal";
            stopStyle = "normal";
        }
        [DataMemberAttribute]
        public string audio { get; set; }

        [DataMemberAttribute]
        public bool? controls { get; set; }

        [DataMemberAttribute]
        public int? top { get; set; }

        [DataMemberAttribute]
        public int? left { get; set; }

        [DataMemberAttribute]
        public double? width { get; set; }

        [DataMemberAttribute]
        public double? height { get; set; }

    }

    [DataContractAttribute]
    class ScreenPosition
    {
        /// <summary>
        /// These are public fields, not properties; DataMemberAttribute works on fields too, so x,
        /// y, width and height are serialized under those names.
        /// </summary>
        [DataMemberAttribute]
        public double x;

        [DataMemberAttribute]
        public double y;

        [DataMemberAttribute]
        public double width;

        [DataMemberAttribute]
        public double height;
    }
}
