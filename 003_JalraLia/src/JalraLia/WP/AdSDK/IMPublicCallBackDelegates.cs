using System.Windows;
using System.Windows.Controls;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;


namespace JalraLia.WP.AdSDK
{
    public class UserLatLong
    {
        /// <summary>
        /// User Latitude
        /// </summary>
        public double Lat { get; set; }
        /// <summary>
        /// User Longitude
        /// </summary>
        public double Long { get; set; }

        /// <summary>
        /// The format is "lat,long", e.g. "12.97,77.59". Values are formatted with the invariant
        /// culture, so the comma only separates the two.
        /// </summary>
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", Lat, Long);
        }
    }

    public class UserLocation
    {
        /// <summary>
        /// User current City, Automatically calculated based on Latlong when the location services are enabled
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// User current State, Automatically calculated based on Latlong when the location services are enabled
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// User current Country, Automatically calculated based on Latlong when the location services are enabled
        /// </summary>
        public string Country { get; set; }
        
        /// <summary>
        /// Null parts print as empty, so an empty location gives "--".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}-{2}", City, State, Country);
        }
    }
}
