/*
 * Event data pairing an HTTP web request with the exception it failed with; the constructor stores
 * both, and read-only properties return them.
 */
namespace Singletons
{
    #region RequestFailedEventArgs
    internal sealed class RequestFailedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Internal writable fields, so code in the assembly can reassign them after construction.
        /// </summary>
        internal System.Net.HttpWebRequest WebRequest;
        internal System.Exception Failure;

        internal RequestFailedEventArgs(System.Net.HttpWebRequest request, System.Exception failure)
        {
            WebRequest = request;
            Failure = failure;
        }

        public System.Net.HttpWebRequest Request
        {
            get { return WebRequest; }
        }

        public System.Exception Exception
        {
            get { return Failure; }
        }
    }
    #endregion
}
