using System;
using System.Collections.Generic;
namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// This class is used to set different parameters to the Ad Request call.
    /// </summary>
    public sealed class IMAdRequest
    {
        #region Privates
        private const string StringAmpersand = "&";
        private const string StringEquals = "=";
        /// <summary>
        /// Starts empty rather than null; the setter accepts any value, including null.
        /// </summary>
        private string searchString = string.Empty;
        /// <summary>
        /// The key value pair for ad request call query.
        /// </summary>
        private Dictionary<string, string> paramsDictionary;
        /// <summary>
        /// Starts as an empty list, but the setter accepts null, so readers cannot assume a
        /// non-null list.
        /// </summary>
        private List<string> keywords = new List<string>();
        private bool boolLocationInquiryAllowed;
        /// <summary>
        /// Left null until AddIDType first runs, so code reading it must handle null.
        /// </summary>
        internal Dictionary<IMIDType, string> dictImIDTypes;
        private string areaCode;
        private string postalCode;
        /// <summary>
        /// The getter and setter do not enforce the stated limit of 20 interests.
        /// </summary>
        private List<string> interests = new List<string>();
        #endregion Privates

        #region Constructors
        ///<summary>
        /// Creates a new IMAdRequest instance.
        /// </summary> 
        public IMAdRequest()
        {

        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// To allow collection of location information.
        /// </summary>
        public bool LocationInquiryAllowed
        {
            get { return boolLocationInquiryAllowed; }
            set { boolLocationInquiryAllowed = value; }
        }

        /// <summary>
        /// Set user selected Keyword
        /// </summary>
        public List<string> Keywords
        {
            get { return keywords; }
            set { keywords = value; }
        }
        /// <summary>
        /// A query string consisting of only alphanumeric characters and commas for multiple search terms.
        /// </summary> 
        public string SearchString
        {
            get { return searchString; }
            set { searchString = value; }
        }
        /// <summary>
        /// Key-Value pair for key value sent in Ad Request call
        /// </summary>
        public Dictionary<string, string> ParamsDictionary
        {
            get { return paramsDictionary; }
            set { paramsDictionary = value; }
        }

        /// <summary>
        /// The age of the user. Only numerical values are allowed(no alphanumeric or special characters).
        /// </summary> 
        public int Age
        {
            get;
            set;
        }
  
        /// <summary>
        /// Income of User
        /// </summary> 
        public double Income
        {
            get;
            set;
        }

        /// <summary>
        /// The DOB of the user.
        /// </summary>
        public DateTime? DateOfBirth
        {
            get;
            set;
        }

        /// <summary>
        /// User’s lat,long.
        /// </summary>
        public UserLatLong LatLong
        {
            get;
            set;
        }


        /// <summary>
        /// The user's current location.
        /// </summary>
        public UserLocation Location
        {
            get;
            set;
        }

        /// <summary>
        /// The education of the user.
        /// </summary> 
        public EducationType Education
        {
            get;
            set;
        }

        /// <summary>
        /// The ethnicity of the user.
        /// </summary>
        public EthnicityType Ethnicity
        {
            get;
            set;
        }
        /// <summary>
        /// The gender of the user.
        /// </summary>
        public GenderType Gender
        {
            get;
            set;
        }
        /// <summary>
        /// The area code of the user for US based users only.
        /// </summary>
        public string AreaCode
        {
            get { return areaCode; }
            set { areaCode = value; }
        }
        /// <summary>
        /// The zip code of the user for US based users only.
        /// </summary>

        public string PostalCode
        {
            get { return postalCode; }
            set { postalCode = value; }
        }
         
        /// <summary>
        /// Values indicating interests for the user. Maximum value limit 20.
        /// </summary>
        public List<string> Interests
        {
            get
            {
                return interests;
            }
            set
            {
                interests = value;
            }
        }
        /// <summary>
        /// Shallow copy: the clone shares the same Keywords, Interests, ParamsDictionary and ID
        /// dictionary instances, so changing a list in one request changes it in the other.
        /// </summary>
        internal IMAdRequest Clone()
        {
            return (IMAdRequest)this.MemberwiseClone();
        }

        /// <summary>
        /// Enum for different IMIDTypes.
        /// </summary>
        public enum IMIDType
        {
            /// <summary>
            /// The given login ID for the user.
            /// </summary>
            ID_LOGIN = 0,
            /// <summary>
            /// The internal session ID for the user. This must be unique for each user on the client.
            /// </summary>
            ID_SESSION
        }

        /// <summary>
        /// Use this method to add ID's from the enum.
        /// </summary>
        /// <param name="imIDType">IMIDType value of the enum</param>
        /// <param name="imIDTypeValue">IMIDTypeValue corresponding to the IMIDType value.</param>
        public void AddIDType(IMIDType imIDType, string imIDTypeValue)
        {
            // Null or empty values are logged and rejected with an exception, so the ID dictionary
            // never holds an empty value.
            if (String.IsNullOrEmpty(imIDTypeValue))
            {
                SDKUtility.LogError(string.Format("[{0}] for [{1}] ", "Invalid IMIDValue. Please provide a valid IMIDValue.", imIDType.ToString()));
                throw new InvalidValueException(string.Format("{0} for {1} ", "Invalid IMIDValue. Please provide a valid IMIDValue.", imIDType.ToString()));
            }
                       
            // The dictionary is created on first use only, so it stays null on requests that never
            // add an ID.
            if (dictImIDTypes == null)
            {
                dictImIDTypes = new Dictionary<IMIDType, string>();
            }
            // A repeated type overwrites the earlier value, so each IMIDType holds at most one
            // entry and the last call wins.
            if (!dictImIDTypes.ContainsKey(imIDType))
            {
                dictImIDTypes.Add(imIDType, imIDTypeValue);
                SDKUtility.LogDebug(String.Format("IMAdRequest::AdIdType:. Added IMIdType [{0}] Value [{1}]", imIDType.ToString(), imIDTypeValue));
            }
            else
            {
                dictImIDTypes[imIDType] = imIDTypeValue;
                SDKUtility.LogDebug(String.Format("IMAdRequest::AdIdType:. IMIdType value for [{0}] updated", imIDType.ToString()));
            }
        }
        #endregion Methods
    }
}
