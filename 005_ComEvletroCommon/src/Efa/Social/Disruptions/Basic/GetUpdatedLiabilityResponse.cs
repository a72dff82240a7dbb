/*
 * Holds a liability value together with the error code and message of the reply that carried it.
 * The values come from the constructor or from the setters.
 */
namespace Com.Evletro.Common.Efa.Social.Disruptions.Basic
{
    public class GetUpdatedLiabilityResponse
    {
        private int _errorCode;
        private string _errorMessage;
        private float _liability;

        /// <summary>
        /// Leaves Liability at 0, ErrorCode at 0 and ErrorMessage at null.
        /// </summary>
        public GetUpdatedLiabilityResponse() { }

        public GetUpdatedLiabilityResponse(float liability, int errorCode, string errorMessage)
        {
            _liability = liability;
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

        public float Liability
        {
            get { return _liability; }
            set { _liability = value; }
        }
    }
}
