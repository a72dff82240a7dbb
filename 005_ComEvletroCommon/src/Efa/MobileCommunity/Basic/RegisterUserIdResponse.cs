/*
 * Carries the outcome of registering a user id: only the shared error code and message, which
 * ToString prints for logging.
 */
namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    public class RegisterUserIdResponse : MCResponse
    {
        public RegisterUserIdResponse() : base() { }

        public RegisterUserIdResponse(int errorCode, string errorMessage) : base(errorCode, errorMessage) { }

        public override string ToString()
        {
            return "(ErrorCode=" + ErrorCode + ", ErrorMessage=" + ErrorMessage + ")";
        }
    }
}
