/*
 * Holds the result of a ratings query: an error code, an error message and the list of ratings.
 * GetRatingsMessage.parseResponse fills it by adding to RatingList and setting the error fields.
 */
namespace Com.Evletro.Common.Efa.Social.Disruptions.Basic
{
    using Com.Evletro.Common.Efa.MobileCommunity.Basic;
    using System.Collections.Generic;

    public class GetRatingsResponse
    {
        private int _errorCode;

        private string _errorMessage;

        private List<Rating> _ratingList;

        /// <summary>
        /// Both constructors create an empty list, so parsers can call Add straight away. The
        /// public setter can still replace the list, even with null.
        /// </summary>
        public GetRatingsResponse()
        {
            RatingList = new List<Rating>();
        }

        /// <summary>
        /// Starts with no ratings, whatever code and message are passed in.
        /// </summary>
        public GetRatingsResponse(int errorCode, string errorMessage)
        {
            _errorCode = errorCode;
            _errorMessage = errorMessage;
            RatingList = new List<Rating>();
        }

        public int ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public List<Rating> RatingList { get => _ratingList; set => _ratingList = value; }
    }
}
