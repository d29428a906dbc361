/*
 * Pairs a Result code with message text for Error handlers.
 */
namespace TFTPClient
{
    using System;

    public class ErrorEventArgs : EventArgs
    {
        private Result result;
        private string message;
        public ErrorEventArgs(Result result, string message)
        {
            // Receive passes either a server error string or an exception message here.
            this.result = result;
            this.message = message;
        }

        public Result Result
        {
            get { return result; }
        }

        public string Message
        {
            get { return message; }
        }
    }
}
