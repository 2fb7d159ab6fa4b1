using System;


namespace SoldeRia.SecurityShield
{
	#region SOAP Events

    /// <summary>
    /// General event for communicating with SOAP webservices
    /// </summary>
    public class SOAPEventArgs : EventArgs
    {
        private string msg;

        /// <summary>
        /// Initialization
        /// </summary>
        public SOAPEventArgs()
        {
            msg = string.Empty;
        }
        /// <summary>
        /// Initialize with a message
        /// </summary>
        /// <param name="message">Message string</param>
        public SOAPEventArgs(string message)
        {
            // A null argument is kept as null. Only the parameterless constructor guarantees an
            // empty string.
            msg = message;
        }

        /// <summary>
        /// Returns the message
        /// </summary>
        public string Message
        {
            get { return msg; }
        }
    }

    /// <summary>
    /// Event for communicating with SOAP webservices containing an error result
    /// </summary>
    public class SOAPErrorArgs : EventArgs
    {
        /// <summary>
        /// Both fields are set only in constructors, so an instance never changes after creation.
        /// </summary>
        private string msg;
        private string meth;

        /// <summary>
        /// Overloaded initialization
        /// </summary>
        public SOAPErrorArgs()
        {
            msg = string.Empty;
            meth = string.Empty;
        }
        /// <summary>
        /// Overloaded initialization
        /// </summary>
        /// <param name="message">Message string</param>
        public SOAPErrorArgs(string message)
        {
            // The method defaults to empty, so handlers can test Method against string.Empty to
            // see whether a failing method was named.
            msg = message;
            meth = string.Empty;
        }
        /// <summary>
        /// Overloaded initialization
        /// </summary>
        /// <param name="message">Message string</param>
        /// <param name="method">Method indicator</param>
		public SOAPErrorArgs(string message, string method)
		{
			msg = message;
			// Neither value is checked, so either may be null when passed that way.
			meth = method;
		}

        /// <summary>
        /// Returns the message
        /// </summary>
        public string Message
        {
            get { return msg; }
        }
        /// <summary>
        /// Method used that generated the error
        /// </summary>
        public string Method
        {
            get { return meth; }
        }
    }

	/// <summary>
    /// Simple event that is used for many places
	/// </summary>
    public class SimpleEventArgs : EventArgs
	{
        private string msg;

		/// <summary>
		/// Initialization
		/// </summary>
        public SimpleEventArgs()
		{
            msg = string.Empty;
		}
        /// <summary>
        /// A null message stays null, unlike the parameterless form, which yields an empty string.
        /// </summary>
        public SimpleEventArgs(string message)
        {
            msg = message;
        }

        public string Message
        {
            get { return msg; }
        }
    }

	#endregion

    #region SOAP Exceptions

    /// <summary>
    /// General exception for the web service class
    /// </summary>
    public class SOAPMessageException : System.Exception
    {
        private string msg;

        public SOAPMessageException(string message)
        {
            // Null is stored as given, so Message can return null.
            msg = message;
        }

        /// <summary>
        /// Overrides the base message so the text stored here is what callers see. The message is
        /// not passed to the base constructor, so only this override returns it.
        /// </summary>
        public override string Message
        {
            get { return msg; }
        }
    }

	#endregion

}
