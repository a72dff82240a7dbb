/*
 * Carries the error code and message from a create-username reply. The values come either from the
 * two-argument constructor or from the setters afterwards.
 */
namespace Com.Evletro.Common.Efa.Social.Disruptions.Basic
{
    public class CreateUsernameResponse
    {
        private int _errorCode;
        private string _errorMessage;

        /// <summary>
        /// Leaves ErrorCode at 0 and ErrorMessage at null.
        /// </summary>
        public CreateUsernameResponse() { }

        public CreateUsernameResponse(int errorCode, string errorMessage)
        {
            _errorCode = errorCode;
            _errorMessage = errorMessage;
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
    }
}
