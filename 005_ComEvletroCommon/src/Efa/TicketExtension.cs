namespace Com.Evletro.Common.Efa
{
    namespace Basic
    {
        /// <summary>
        /// Class <c>TicketExtension</c> is the base of additional, backend specific ticket information.
        /// </summary>
        public abstract class TicketExtension
        {
            /// <summary>
            /// Creates a copy of this ticket extension.
            /// </summary>
            /// <returns>
            /// A copy of this ticket extension.
            /// </returns>
            public abstract TicketExtension Copy();
        }
    }
}
