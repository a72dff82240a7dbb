/*
 * Carries the outcome of creating a rating: only the shared error code and message, which ToString
 * prints for logging.
 */
namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    public class CreateRatingResponse : MCResponse
    {
        public CreateRatingResponse() : base() { }

        public CreateRatingResponse(int errorCode, string errorMessage) : base(errorCode, errorMessage) { }

        public override string ToString()
        {
            return "(ErrorCode=" + ErrorCode + ", ErrorMessage=" + ErrorMessage + ")";
        }
    }
}
