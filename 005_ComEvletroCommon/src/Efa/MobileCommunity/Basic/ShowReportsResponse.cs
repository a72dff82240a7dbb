using System.Collections.Generic;


namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    /// <summary>
    ///  Reponse that encapsles a list of Realtime-Reports
    /// </summary>
    public class ShowReportsResponse : MCResponse
    {
        /// <summary>
        /// Both constructors set this to an empty list, so ToString can read Count unless a caller
        /// later assigns null.
        /// </summary>
        private List<Report> _reportList;

        /// <summary>
        ///  Default Constructor
        /// </summary>
        public ShowReportsResponse()
        {
            // Starts with an empty list so consumers can iterate without a null check.
            ReportList = new List<Report>();
        }

        /// <summary>
        ///  Constructor for error messages
        /// </summary>
        /// <param name="errorCode">ErrorCode of request.</param>
        /// <param name="errorMessage">Errormessage of the request.</param>
        public ShowReportsResponse(int errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
            // An error response still carries an empty list, never null, from construction.
            ReportList = new List<Report>();
        }

        /// <summary>
        ///  List of Realtime-Report.
        /// </summary>
        public List<Report> ReportList
        {
            get { return _reportList; }
            set { _reportList = value; }
        }

        /// <summary>
        ///  textual represenation of this response.
        /// </summary>
        /// <returns>A textual representaion of this object, using ErrorCode, Errormessage and the number of Realtime-Reports.</returns>
        public override string ToString()
        {
            // Throws if ReportList has been set to null after construction.
            return "(ErrorCode=" + ErrorCode + ", ErrorMessage=" + ErrorMessage + ", Reports-Count=" + ReportList.Count + ")";
        }
    }
}
