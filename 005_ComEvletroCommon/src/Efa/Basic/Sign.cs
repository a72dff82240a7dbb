/*
 * Describes a sign by its kind, text and link.
 */
namespace Com.Evletro.Common.Efa.Basic
{
    public class Sign
    {
        /// <summary>
        /// UNKNOWN_SIGN_TYPE is 0, so an unset Type reads as unknown.
        /// </summary>
        public enum SignType
        {
            UNKNOWN_SIGN_TYPE = 0,

            DIRECTION,
            ROUTE_ID,
            EXIT_NUMBER
        };

        public SignType Type { get; set; }

        public string Text { get; set; }

        public string Url { get; set; }
    };
}
