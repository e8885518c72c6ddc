/*
 * An exception that holds only a message and an optional inner exception; ErrorMessage returns the
 * same text as Message.
 */
using System;

namespace Galsavel.Framework
{
    [Serializable()]
    public class CustomException : System.Exception
    {
        public string ErrorMessage
        {
            get
            {
                return this.Message.ToString();
            }
        }

        public CustomException(string errorMessage) : base(errorMessage) { }
        public CustomException(string errorMessage, Exception innerEx)
            : base(errorMessage, innerEx)
        { }
    }
}
