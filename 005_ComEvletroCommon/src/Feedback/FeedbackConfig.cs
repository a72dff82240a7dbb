using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Storage;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Com.Evletro.Common.Feedback
{
    /// <summary>
    /// Where feedback mails go: one address per category label, else the default recipients.
    /// The remote config delivers it and it is kept in the app's cache folder.
    /// </summary>
    public class FeedbackConfig
    {
        private const string FOLDER = "cache";
        private const string FILE_NAME = "feedback_config.json";

        public long OfficialModificationStamp { get; set; }

        public List<string> DefaultRecipients { get; set; } = new List<string>();

        /// <summary>
        /// Category label to mail address; the address may be null.
        /// </summary>
        public Dictionary<string, string> Categories { get; set; } = new Dictionary<string, string>();

        [JsonIgnore]
        public List<string> CategoriesAsList
        {
            get { return Categories.Keys.ToList(); }
        }

        /// <summary>
        /// The stored config; null when none was stored or it can't be read.
        /// </summary>
        public static FeedbackConfig Load()
        {
            try
            {
                IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
                if (file == null || !file.FileExists(FOLDER, FILE_NAME))
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(file.OpenFileForRead(FOLDER, FILE_NAME)))
                {
                    return JsonConvert.DeserializeObject<FeedbackConfig>(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                EvletroLogger.w(e);
                return null;
            }
        }

        public void Save()
        {
            IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
            file.CreateFolders(FOLDER);
            using (Stream stream = file.OpenFileForWrite(FOLDER, FILE_NAME))
            {
                // Truncating keeps a shorter config from leaving old bytes behind.
                stream.SetLength(0);
                byte[] content = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
                stream.Write(content, 0, content.Length);
            }
        }
    }
}
