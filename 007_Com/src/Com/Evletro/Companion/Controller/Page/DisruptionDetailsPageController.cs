using System;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Http;

namespace Com.Evletro.Companion.Controller.Page
{
    /// <summary>
    /// Listens to its own rating request and reports the outcome through
    /// CreateRatingRequestFinished.
    /// </summary>
    public class DisruptionDetailsPageController : PageController, IHttpListener
    {
        private CreateRatingRequest _createRatingRequest;
        public int ErrorCode { get; set; }
        public event EventHandler<int> CreateRatingRequestFinished;
        public void OnAborted(HttpRequest request)
        {
            // Failed
            if (request is CreateRatingRequest)
            {
                // An abort has no server response, so -1 is reported as the error code.
                ErrorCode = -1;
                CreateRatingRequestFinished?.Invoke(this, ErrorCode);
            }
        }

        public void OnContentUpdate(HttpRequest request, object newObject)
        {

        }

        public void OnResponseReceived(HttpRequest request)
        {
            // The response was received 
            if(request is CreateRatingRequest)
            {
                CreateRatingRequest tRequest = (CreateRatingRequest) request;
                // The server's error code is passed on unchanged to event subscribers.
                ErrorCode = tRequest.Response.ErrorCode;
                CreateRatingRequestFinished?.Invoke(this, ErrorCode);
            }
            
        }

        public override void Pause()
        {
            
        }

        public override void Resume()
        {
            
        }
        /// <summary>
        /// Sends the corresponding rating to the server. 
        /// It will result in an event for success or failure 
        /// </summary>
        /// <param name="ratingValue">The rating value</param>
        /// <param name="note">The note entered by the user</param>
        /// <param name="reportId">The ID for the disruption report</param>
        public bool SendRating(float ratingValue, string note, string reportId)
        {
            Rating rating = new Rating();
            rating.Value = ratingValue;
            rating.Note = note;
            // A reportId that is not a whole number throws here, before any request is created or
            // started.
            rating.Id = Int32.Parse(reportId);
            // Replaces the stored request, so AbortRatingRequest only reaches the most recent one.
            this._createRatingRequest = new CreateRatingRequest(rating, this);

            this._createRatingRequest.Start();
            // True means the request was started; the outcome arrives later through the event.
            return true;
        }
        /// <summary>
        /// Aborts the rating request if any 
        /// </summary>
        public void AbortRatingRequest()
        {
            // Does nothing if no rating has been sent yet.
            this._createRatingRequest?.Abort();
        }

        public override void TearDown()
        {
            
        }
    }
}
