namespace Com.Evletro.Common.Efa.Http
{
    /**
     * Represents a detailed EFA error. Usable only if the respective error code has been passed with an error code.
     */
    public struct EFAError
    {
        /// <summary>
        /// Only meaningful together with code, which identifies the error within this module.
        /// </summary>
        public EFAModule module;
        public int code;
        public string usage;
    }
}
