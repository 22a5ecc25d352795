/*
 * Two exception types wrap a failure from encryption or decryption. Each keeps the inner exception
 * and builds Message by joining its own text and the inner exception's text with " - ", so "Bad
 * key" over "Length is invalid" reads "Bad key - Length is invalid".
 */
using System;

namespace DrasaNor
{
    #region EncryptionException
    internal class EncryptionException : ApplicationException
    {
        public EncryptionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public override string Message
        {
            get
            {
                return base.Message + " - " + this.InnerException.Message;
            }
        }
    }
    #endregion

    #region DecryptionException
    internal class DecryptionException : ApplicationException
    {
        public DecryptionException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public override string Message
        {
            get
            {
                return base.Message + " - " + this.InnerException.Message;
            }
        }
    }
    #endregion

}
