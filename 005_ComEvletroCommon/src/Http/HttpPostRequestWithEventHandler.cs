/*
 * Lets POST requests raise OnRequestFailed or OnRequestFinished through protected helpers; each
 * passes this request and new EventArgs, and does nothing without subscribers.
 */
using System;

namespace Com.Evletro.Common.Http
{
    public abstract class HttpPostRequestWithEventHandler : HttpPostRequest
    {
        public event EventHandler OnRequestFailed;

        public event EventHandler OnRequestFinished;

        public HttpPostRequestWithEventHandler()
        {
        }

        protected void RequestFailed()
        {
            OnRequestFailed?.Invoke(this, new EventArgs());
        }

        protected void RequestFinished()
        {
            OnRequestFinished?.Invoke(this, new EventArgs());
        }
    }
}
