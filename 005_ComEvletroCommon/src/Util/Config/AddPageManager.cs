/*
 * Downloads an HTML page for each bundle into local storage and returns a file URL to the cached
 * copy. The bundle supplies a language-to-URL dictionary under Keys.URL_KEY and a key under
 * Keys.KEY. The URL for the current I18n.I18n.LANGUAGE is used, and the page is stored as
 * AdditionalPageCache/<key>_<language>/<key>.html. TryUpdateCache starts the download on a
 * background task without waiting. GetCachedFile only builds the path, so it can point at a page
 * saved in an earlier run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Storage;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util.Config
{
    public class AddPageManager
    {
        private static AddPageManager _instance = null;
        /// <summary>
        /// Created on first access; the lock on padlock ensures that concurrent first calls produce
        /// only one object.
        /// </summary>
        public static AddPageManager Instance
        {
            get
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new AddPageManager();
                    }
                    return _instance;
                }
            }
        }
        private static readonly object padlock = new object();

        /// <summary>
        /// Ensures the AdditionalPageCache root folder exists before any page folder is created
        /// below it.
        /// </summary>
        public AddPageManager()
        {
            IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
            file.CreateFolders("AdditionalPageCache");
        }

        /// <summary>
        /// Returns at once without waiting, and a failed download is only logged, so the caller
        /// gets no result.
        /// </summary>
        public void TryUpdateCache(EvletroBundle bundle)
        {
            Task.Run(async () => {
                if(!(await DownloadPage(bundle)))
                {
                    EvletroLogger.i("AddPageManager -  something went wrong downloading a page. Abort.");
                }
            });
        }

        /// <summary>
        /// Returns true only after the whole response stream is copied to disk; any exception
        /// during the request or the write is logged and yields false. Example: key "help" and
        /// language "de" give name "help_de" and the file AdditionalPageCache/help_de/help.html.
        /// </summary>
        private async Task<bool> DownloadPage(EvletroBundle bundle)
        {
            Dictionary<string, string> dict = bundle.GetValue(Keys.URL_KEY, (Dictionary<string,string>)null);
            if (!dict.ContainsKey(I18n.I18n.LANGUAGE))
            {
                EvletroLogger.e("WebPage has no url to load !");
                return false;
            }

            string url = dict[I18n.I18n.LANGUAGE];
            string key = bundle.GetValue(Keys.KEY, string.Empty);
            string name = key + "_" + I18n.I18n.LANGUAGE;

            try
            {
                HttpClient client = new HttpClient();
                // The no-cache request header asks caches along the way for a fresh copy instead
                // of a stored one.
                client.DefaultRequestHeaders.CacheControl = System.Net.Http.Headers.CacheControlHeaderValue.Parse("no-cache");
                EvletroLogger.i("Downloading Page for " + name + " from " + url);
                Stream stream = await client.GetStreamAsync(new Uri(url));

                IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);                
                file.CreateFolders("AdditionalPageCache/" + name);
                file.CreateFile("AdditionalPageCache/" + name, key + ".html", false);
                EvletroLogger.i("CreateFile - AdditionalPageCache/" + name + "/" + key + ".html");
                var buffer = new byte[32768];
                using (var output = file.OpenFileForWrite("AdditionalPageCache/" + name, key + ".html"))
                {
                    // Truncating first ensures that no tail of a longer, older page remains when
                    // the new page is shorter.
                    output.SetLength(0);
                    int read;
                    // Copies in 32 KB chunks until Read returns 0 at the end of the stream.
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read);
                    }

                    await output.FlushAsync();
                    output.Dispose();
                }
                EvletroLogger.i("Page saved");
                return true;
            }
            catch (Exception ex)
            {
                EvletroLogger.w("Error saving page " + name + " from " + url, ex);
            }
            return false;
        }

        public string GetCachedFile(EvletroBundle bundle)
        {
            Dictionary<string, string> dict = bundle.GetValue(Keys.URL_KEY, (Dictionary<string, string>)null);
            if (dict == null || !dict.ContainsKey(I18n.I18n.LANGUAGE))
            {
                EvletroLogger.e("WebPage has no url to load !");
                return string.Empty;
            }

            string key = bundle.GetValue(Keys.KEY, string.Empty);
            string name = key + "_" + I18n.I18n.LANGUAGE;
            IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
            string htmlFilePath = "file://" + file.GetAbsoluteFilePath("AdditionalPageCache/") + name + "/" + key + ".html";
            EvletroLogger.i("AddPageManager - Try to get " + htmlFilePath);
            if (dict.ContainsKey(I18n.I18n.LANGUAGE))
            {
                return htmlFilePath;
            }

            return string.Empty;
        }
    }
}
