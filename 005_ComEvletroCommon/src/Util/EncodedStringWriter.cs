namespace Com.Evletro.Common.Util
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// A StringWriter which supports encoding.
    /// </summary>
    public class EncodedStringWriter : StringWriter
    {
        /// <summary>
        /// Encoding.Default is used until a non-null encoding is passed to the constructor.
        /// </summary>
        private Encoding _encoding = Encoding.Default;
        public override Encoding Encoding
        {
            get { return _encoding; }
        }

        /// <summary>
        /// Initializes the StringWriter with the default Encoding.
        /// </summary>
        public EncodedStringWriter() { }

        /// <summary>
        /// Initializes the StringWriter with the specified Encoding.
        /// </summary>
        public EncodedStringWriter(Encoding encoding)
        {
            // A null encoding keeps Encoding.Default instead of throwing, so the getter never
            // returns null.
            if(encoding != null)
            {
                this._encoding = encoding;
            }
        }
    }
}
