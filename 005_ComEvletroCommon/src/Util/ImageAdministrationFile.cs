namespace Com.Evletro.Common.Util
{
    using System.Linq;

    /// <summary>
    /// Imageadmistration file.
    /// </summary>
    public class ImageAdministrationFile
    {
        private string _previewPath;

        /// <summary>
        /// Optional meta data; can be null
        /// </summary>
        public ImageMetaData MetaData { get; set; }

        /// <summary>
        /// Preview path of an image; can be null
        /// </summary>
        public string PreviewPath
        {
            get
            {
                // Falls back to Path when no preview is set, so a null or empty preview shows the
                // full image.
                if (string.IsNullOrEmpty(_previewPath))
                {
                    return Path;
                }
                else
                {
                    return _previewPath;
                }
            }

            set
            {
                _previewPath = value;
            }
        }

        /// <summary>
        /// Path of an image
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Name of an image
        /// </summary>
        public string Name
        {
            get
            {
                // Takes the text after the last '/'; for example "a/b/c.jpg" gives "c.jpg", a path
                // with no '/' is returned whole, and a null Path gives "".
                return this.Path?.Split('/').Last() ?? "";
            }
        }

        /// <summary>
        /// Type of an image
        /// </summary>
        public MediaFileType Type { get; set; }
    }
}
