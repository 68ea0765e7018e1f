/*
 * Holds screen dimensions and orientation; only width and height carry DataMember, so only they
 * take part in data-contract serialization.
 */
using System.Runtime.Serialization;
using Microsoft.Phone.Controls;


namespace JalraLia.WP.AdSDK
{
    [DataContract]
    class ScreenSize
    {
        [DataMember]
        public double width;

        [DataMember]
        public double height;

        public PageOrientation currentOrientation;

        public double actualHeight;

        public double actualWidth;
    }
}
