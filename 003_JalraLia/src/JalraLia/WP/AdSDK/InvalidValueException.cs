using System;

namespace JalraLia.WP.AdSDK
{
    /// <summary>
    /// Represents errors that can occur during Invalid Argument Exception
    /// </summary>
    public class InvalidValueException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the InvalidValueException class.
        /// </summary>
        public InvalidValueException()
        {
        }
        /// <summary>
        /// Initializes a new instance of the InvalidValueException class with a specified
        /// error message.
        /// </summary>
        /// <param name="message"></param>
        public InvalidValueException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Initializes a new instance of the InvalidValueException class with a specified
        /// error message. and InnerException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public InvalidValueException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
