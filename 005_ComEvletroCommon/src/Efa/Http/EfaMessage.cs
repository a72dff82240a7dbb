/*
 * Holds one message read from /efa/msgs/msg, with module, text, numeric code and type;
 * CODE_SHARINGUSEFUL is one code value callers can compare against.
 */
namespace Com.Evletro.Common.Efa.Http
{
    public class EfaMessage
    {
        #region constants
        public const int CODE_SHARINGUSEFUL = -4106;
        #endregion
        #region properties 
        public EFAModule EfaModule { get; set; }

        public string Text { get; set; }

        public int Code { get; set; }

        public string Type { get; set; }
        #endregion
    }
}
