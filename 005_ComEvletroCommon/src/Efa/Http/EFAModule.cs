namespace Com.Evletro.Common.Efa.Http
{
    /**
	 * Labels the module which has created an {@link EFAError}. Use this together with an error code to identify a
	 * detailed error.
	 */
    public enum EFAModule
    {
        /// <summary>
        /// Explicit values keep the numbering stable if members are reordered.
        /// </summary>
        Unknown = 0,
        BROKER = 1,
        IT_KERNEL = 2,
        PT_KERNEL = 3,
        Itp_Monomodal = 4
    }
}
