/*
 * Base of the mobile-community response types: it holds the numeric error code and message that
 * each request's HandleResponse fills from the Code and Error fields of the JSON reply. It also
 * holds named constants for the codes, which callers compare ErrorCode against, for example OK or
 * USER_ID_ALREADY_EXISTS in RegisterUserIdRequest and REPORT_ID_NOT_EXIST in
 * GetReportDetailsRequest.
 */
namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    public abstract class MCResponse
    {

        /// <summary>
        /// 0 means success. Handlers compare against these names, so the numbers
        /// must stay in step with the service.
        /// </summary>
        public const int OK = 0;
        public const int JSON_ERROR = 1;
        public const int NO_USER_ID = 2;
        public const int NO_VALUE = 3;
        public const int NO_REPORT_ID = 4;
        public const int NO_CONTENT = 5;
        public const int NO_TYPES = 6;
        public const int NO_LABELS = 7;
        public const int INVALID_USER_ID = 8;
        public const int NOTE_TOO_LARGE = 9;
        public const int USER_ID_TOO_LARGE = 10;
        public const int USER_ID_NOTAUTHORIZED = 11;
        public const int REPORT_ID_NOT_EXIST = 12;
        public const int USER_ID_ALREADY_EXISTS = 13;
        public const int USER_ID_NOT_EXISTS = 14;
        public const int NO_USER_NAME = 15;
        public const int USER_NAME_TOO_LARGE = 16;
        public const int USER_NAME_ALREADY_EXISTS = 17;
        public const int INTERNAL_ERROR = 18;
        public const int ILLEGAL_USER_ID = 19;
        public const int ILLEGAL_USER_ID_LENGTH = 20;
        public const int ILLEGAL_REPORT_CONTENT = 21;
        public const int TOO_MANY_REPORTS = 22;
        public const int USER_ALREADY_RATED = 23;
        public const int NO_PASSWORD = 24;
        public const int WRONG_PASSWORD = 25;
        public const int USERNAME_NOT_EXISTS = 26;
        public const int MISSING_STATS_PARAM = 27;
        public const int SOCKET_TIMEOUT = 28;
        public const int NO_EMAIL = 29;
        public const int ILLEGAL_REFERENCEDATA = 30;
        public const int REPORT_ALREADY_EXISTS = 31;

        /// <summary>
        /// Written only by the handlers when the reply holds a non-null Code; any value outside the
        /// named constants is kept as it came.
        /// </summary>
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Used by every request handler before parsing starts.
        /// </summary>
        public MCResponse()
        {
            // -1 matches none of the constants and marks that no Code was read, so a reply without
            // a Code field stays at -1 instead of passing as OK.
            ErrorCode = -1;
        }

        public MCResponse(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }
}
