using System;

namespace Com.Evletro.Common.Efa.EvletroTicketing
{
    /// <summary>
    /// Defines a generic error that occurs during ticketing.
    /// </summary>
    public class EvletroTicketingError
    {
        /// <summary>
        /// Unique error types.
        /// </summary>
        public enum ErrorTypes
        {
            Unknown,
            Authorization,
            NoNetwork,
            Parser,
            ServerNotAvailable,
            InternalServerError,
            TicketSaving,
            TokenSaving,
            NoRelationId,
            NO_PRODUCTS_FOUND,
            RefreshBarcodeTimeError,
            TICKETLIMIT,
            TICKET_NOT_AVAILABLE
        }

        /// <summary>
        /// Combined with ErrorTypes, this picks a more specific localized message when one exists.
        /// </summary>
        public enum Process
        {
            Undefined,
            ChangePaymentMethod,
            BuyCredit,
            GetUserCredit,
            GetUserData,
            ListOrders,
            ListProducts,
            Purchase,
            SignIn,
            UseCredit,
            TicketRelease,
            TicketRetrieve,
            UnsubscribeContract,
            GetUserContractsRequest,
            PROCESS_GET_TICKET_FOR_LOCALCHECKOUT,
            PROCESS_ADD_TO_SHOPPING_CART
        }

        private readonly EvletroTicketingError.ErrorTypes _errorType;

        /// <summary>
        /// Unique type of the error.
        /// </summary>
        public EvletroTicketingError.ErrorTypes ErrorType
        {
            get { return _errorType; }
        }

        /// <summary>
        /// Some data that is attached to the error.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Can be used to set a custom message.
        /// </summary>
        public string MessageOverride { get; set; }

        /// <summary>
        /// This can be used to further define the provided error type
        /// because in some cases the API response message is identical
        /// for different error situations.
        /// </summary>
        public Process ProcessType { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="errorType">Type of the error.</param>
        public EvletroTicketingError(EvletroTicketingError.ErrorTypes errorType)
        {
            _errorType = errorType;
            ProcessType = Process.Undefined;
        }

        /// <summary>
        /// Provide the error message that should be displayed 
        /// to the user.
        /// </summary>
        /// <returns>Textual description of the error.</returns>
        public string GetMessage()
        {
            // Lookup order: explicit override, then a "process_errortype" key, then an
            // errortype-only key, then the bare enum name. For example, a Parser error during
            // Purchase tries "EvletroTicketing_Error_Purchase_Parser" first.
            if (MessageOverride != null)
            {
                return MessageOverride;
            }

            // With ProcessType left at Undefined, this tries a key containing "Undefined", so such
            // keys can exist as defaults.
            if (I18n.I18n.Has(String.Concat("EvletroTicketing_Error_", ProcessType, "_", ErrorType)))
            {
                return I18n.I18n.Get(String.Concat("EvletroTicketing_Error_", ProcessType, "_", ErrorType));
            }

            if (I18n.I18n.Has(String.Concat("EvletroTicketing_Error_", ErrorType)))
            {
                return I18n.I18n.Get(String.Concat("EvletroTicketing_Error_", ErrorType));
            }

            // Last resort, so the user always gets some text, even if it is only the enum name.
            return ErrorType.ToString();
        }
    }
}
