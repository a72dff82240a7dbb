/*
 * Builds WebView URLs and base URLs for HTML kept either in the app's bundled assets or in the
 * app's Personal folder.
 */
using System;
using System.Text;
using Com.Evletro.Common.Util.Web;

namespace Com.Evletro.Common.Droid.Util.Web
{
    public class AndroidEvletroLocalWebViewSource : IEvletroLocalWebViewSource
    {
        /// <summary>
        /// Get a string as preparation for WebView.Source, e.g. for localized htmls.
        /// Requires a folder with content located in PCL/Assets, e.g. /Assets/Html/de
        /// </summary>
        public string Get(RootFolderType folderType, string filename, params string[] folderStructure)
        {
            var str = new StringBuilder(string.Empty);

            if (folderType == RootFolderType.INSTALL_FOLDER)
            {
                str.Append(@"file:///android_asset/");

                if (folderStructure != null)
                    foreach (var folder in folderStructure)
                    {
                        str.Append(folder);
                        str.Append(@"/");
                    }

                str.Append(filename);
            }
            else if (folderType == RootFolderType.LOCAL_FOLDER)
            {
                str.Append("file://");
                str.Append(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                str.Append("/");
                if (folderStructure != null)
                    foreach (var folder in folderStructure)
                    {
                        str.Append(folder);
                        str.Append("/");
                    }

                str.Append(filename);
            }


            // Any other folder type leaves the builder empty, so an empty string is returned.
            return str.ToString();
        }

        /// <summary>
        /// Assets give the /android_asset/ path without a scheme, local files give the Personal
        /// folder path, and any other type gives an empty string.
        /// </summary>
        public string GetBaseURL(RootFolderType folderType)
        {
            if (folderType == RootFolderType.INSTALL_FOLDER)
            {
                return "/android_asset/";
            }
            else if (folderType == RootFolderType.LOCAL_FOLDER)
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return string.Empty;
        }
    }
}
