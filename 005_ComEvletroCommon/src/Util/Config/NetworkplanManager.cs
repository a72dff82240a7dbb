/*
 * Keeps the local network plan PDFs and thumbnails in step with a list of plan definitions, and
 * saves that list to networkplans/networkplans_def.xml. LoadFromDefinition restores the saved list
 * into _networkPlans and raises OnLoaded. InitNetworkPlans then compares an incoming list with the
 * stored one by Key, downloads new or changed plans in the background, deletes the files of plans
 * it drops, and replaces and saves the list. DownloadNetworkPlan and DeleteNetworkPlan can also be
 * called directly; both update LastDownloadStamp on the plan and on its matching stored entry,
 * then rewrite the definition file. Files are named <Key>.pdf and <Key>_thumb.png inside the
 * networkplans folder.
 */
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Xml;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util.Config
{
    public class NetworkplanManager
    {
        /// <summary>
        /// Raised by LoadFromDefinition after a read that did not throw, including when the
        /// definition file is empty.
        /// </summary>
        public event EventHandler OnLoaded;

        private static string LOG_TAG = "NetworkPlanManger: ";

        private static NetworkplanManager _instance;

        private List<NetworkPlan> _networkPlans = new List<NetworkPlan>();

        /// <summary>
        /// Returns the live list, not a copy; InitNetworkPlans later assigns a new list, so a
        /// reference a caller keeps can go out of date.
        /// </summary>
        public List<NetworkPlan> NetworkPlans
        {
            get
            {
                return _networkPlans;
            }
        }

        public bool IsLoaded { get; private set; }

        private object _lock = new object();

        public static NetworkplanManager Instance
        {
            get
            {
                if (_instance == null)                
                    _instance = new NetworkplanManager();                
                return _instance;
            }
        }

        /// <summary>
        /// Ensures the folder and the definition file exist so LoadFromDefinition can open the
        /// file; IsLoaded stays false until a load completes.
        /// </summary>
        private NetworkplanManager()
        {
            IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
            file.CreateFolders("networkplans");
            file.CreateFile("networkplans", "networkplans_def.xml", false);
            IsLoaded = false;
        }

        /// <summary>
        /// Writes the whole list after truncating the old file; errors are logged and swallowed,
        /// and the result is always 0. The root name "networkplans" and the namespace must match
        /// the serializer in LoadFromDefinition, or the saved file cannot be read back.
        /// </summary>
        private async Task<int> SaveNetworkPlanDefinition(List<NetworkPlan> plans)
        {
            try
            {
                IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
                using (Stream output = file.OpenFileForWrite("networkplans", "networkplans_def.xml"))
                {
                    output.SetLength(0);
                    DataContractSerializer dcs = new DataContractSerializer(typeof(List<NetworkPlan>), "networkplans", typeof(NetworkPlan).Namespace);
                    dcs.WriteObject(output, plans);
                    await output.FlushAsync();
                    output.Dispose();
                }
            }
            catch(Exception e)
            {
                EvletroLogger.e("Error saving network plan definition: " + e);
            }
            return 0;
        }

        /// <summary>
        /// True when no stored plan has the same key, or when the stored copy was downloaded before
        /// the plan's last modification. Example: a stored LastDownloadStamp of -1 with
        /// ModificationStamp 5 gives true; 5 and 5 give false.
        /// </summary>
        public bool RequiresUpdate(NetworkPlan plan)
        {
            NetworkPlan existingPlan = _networkPlans.FirstOrDefault((p) => p.Key.Equals(plan.Key));
            if (existingPlan == null || existingPlan.LastDownloadStamp < plan.ModificationStamp)
                return true;
            else
                return false;
        }
        /// <summary>
        /// A null list leaves everything unchanged. Every stored plan starts as a deletion
        /// candidate. It is struck off when the new list has a plan with the same key and type AUTO
        /// or ON_DEMAND; Remove finds it through NetworkPlan.Equals, which compares Key.
        /// </summary>
        public void InitNetworkPlans(List<NetworkPlan> plans)
        {
            if (plans == null)
                return;
            List<NetworkPlan> plansToDelete = new List<NetworkPlan>(_networkPlans);
            List<NetworkPlan> plansToSave = new List<NetworkPlan>();
            foreach (NetworkPlan newPlan in plans)
            {
                // A missing thumbnail is fetched synchronously on the calling thread before the
                // plan is compared.
                if (!(DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance).FileExists("networkplans", newPlan.Key + "_thumb.png")))
                {
                    DownloadThumbnail(newPlan).ConfigureAwait(false).GetAwaiter().GetResult();
                }

                NetworkPlan existingPlan = _networkPlans.FirstOrDefault((p) => p.Key.Equals(newPlan.Key));
                if(existingPlan != null)
                {
                    // Carrying over the stored download time keeps the saved definition aware that
                    // the file is already on disk, so RequiresUpdate does not report it as
                    // missing.
                    newPlan.LastDownloadStamp = existingPlan.LastDownloadStamp;
                }
                // AUTO plans are queued for download when they are new or when their
                // ModificationStamp is newer than the stored one.
                if (newPlan.DownloadType.Equals(NetworkPlan.DOWNLOAD_TYPE_AUTO))
                {
                    if(existingPlan == null || existingPlan.ModificationStamp < newPlan.ModificationStamp)
                    {
                        EvletroLogger.i(LOG_TAG + "Plan is on AUTO needs to be updated: " + newPlan.Key);
                        plansToSave.Add(newPlan);
                        plansToDelete.Remove(newPlan);
                    }
                    else
                    {
                        EvletroLogger.i(LOG_TAG + "Plan is on AUTO and will be kept as it is: " + newPlan.Key);
                        plansToDelete.Remove(newPlan);
                    }
                }
                else if (newPlan.DownloadType.Equals(NetworkPlan.DOWNLOAD_TYPE_ON_DEMAND))
                {
                    //handle by existance of the network plan
                    if (existingPlan != null && existingPlan.ModificationStamp < newPlan.ModificationStamp)
                    {
                        EvletroLogger.i(LOG_TAG + "Plan is on ON DEMAND needs to be updated: " + newPlan.Key);
                        plansToSave.Add(newPlan);
                        plansToDelete.Remove(newPlan);
                    }
                    else
                    {
                        // A new ON_DEMAND plan, or one whose stored copy is current, is not
                        // downloaded here; only an already stored, older ON_DEMAND plan is
                        // refreshed above.
                        EvletroLogger.i(LOG_TAG + "Plan is ON DEMAND, do nothing at the moment: " + newPlan.Key);
                        plansToDelete.Remove(newPlan);
                    }                    
                }
            }

            // Downloads run one after another on a background task, so InitNetworkPlans returns
            // before they finish. The list is replaced only after the downloads finish, and
            // DownloadNetworkPlan also sets LastDownloadStamp on the new plan objects, so the
            // saved definition includes them.
            Task.Run(async () =>
            {
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                foreach(NetworkPlan plan in plansToSave)
                {
                    await DownloadNetworkPlan(plan, null, null, tokenSource.Token);
                    DownloadThumbnail(plan).ConfigureAwait(false).GetAwaiter().GetResult();
                }
                tokenSource.Dispose();

                // Deletes the PDFs of stored plans whose key is no longer listed or whose new type
                // is neither AUTO nor ON_DEMAND; their thumbnails stay on disk.
                DeleteNetworkPlanFiles(plansToDelete);

                _networkPlans = plans;
                await SaveNetworkPlanDefinition(_networkPlans);
            });                        
        }        

        /// <summary>
        /// Returns false when ThumbnailUrl is null or when any exception occurs; otherwise copies
        /// the response body into &lt;Key&gt;_thumb.png in 32 KB chunks and returns true.
        /// </summary>
        public async Task<bool> DownloadThumbnail(NetworkPlan plan)
        {
            if (plan.ThumbnailUrl == null)
                return false;
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.UserAgent.Clear();
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(new ProductHeaderValue("app")));
                EvletroLogger.i(LOG_TAG + "Downloading Networkplan thumbnail " + plan.Key + " from " + plan.ThumbnailUrl);
                // ResponseHeadersRead lets the body be copied as it arrives instead of being fully
                // buffered first.
                Stream stream = await (await client.GetAsync(new Uri(plan.ThumbnailUrl), HttpCompletionOption.ResponseHeadersRead)).Content.ReadAsStreamAsync();


                IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
                file.CreateFile("networkplans", plan.Key + "_thumb.png", false);

                long writtenBytes = 0;
                var buffer = new byte[32768];
                using (var output = file.OpenFileForWrite("networkplans", plan.Key + "_thumb.png"))
                {
                    output.SetLength(0);
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read);
                        writtenBytes += read;
                    }

                    await output.FlushAsync();
                    output.Dispose();
                }
                
                return true;
            }
            catch (Exception e)
            {
                EvletroLogger.e(LOG_TAG + "Error while downloading Networkplan thumbnail " + plan.Key);
                EvletroLogger.e(e);
                return false;
            }
        }

        /// <summary>
        /// Removes the plan's PDF and resets LastDownloadStamp to -1 on both the passed object and
        /// the stored entry with the same key. RequiresUpdate then reports true for any
        /// ModificationStamp above -1. The definition is saved synchronously before the method
        /// returns.
        /// </summary>
        public void DeleteNetworkPlan(NetworkPlan networkPlan)
        {
            DeleteNetworkPlanFiles(new List<NetworkPlan>() { networkPlan });
            networkPlan.LastDownloadStamp = -1;
            NetworkPlan existingPlan = _networkPlans.FirstOrDefault((p) => p.Key.Equals(networkPlan.Key));
            if (existingPlan != null)
                existingPlan.LastDownloadStamp = -1;
            SaveNetworkPlanDefinition(_networkPlans).ConfigureAwait(false).GetAwaiter().GetResult();

        }

        private void DeleteNetworkPlanFiles(List<NetworkPlan> networkPlans)
        {
            IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);

            foreach (NetworkPlan deletePlan in networkPlans)
            {
                EvletroLogger.i(LOG_TAG + "Deleting Networkplan: " + deletePlan.Key);
                file.DeleteFile("networkplans", deletePlan.Key + ".pdf");
            }
        }

        /// <summary>
        /// Result codes are -2 when there is no internet access, checked before the request and
        /// again after a failure, or when no response was received. The result is 0 when the
        /// download is cancelled, and otherwise an HTTP status. A non-success status is raised as
        /// an exception; the catch block then returns that status if the response was a PDF, and
        /// 404 if not. Either handler may be null, and downloadFinished runs only on success.
        /// </summary>
        public async Task<int> DownloadNetworkPlan(NetworkPlan plan, EventHandler downloadStarted, EventHandler downloadFinished, CancellationToken token)
        {
            if (!DependencyService.Get<INetworkInformation>(DependencyFetchTarget.GlobalInstance).HasInternetAccess())
            {
                return -2;
            }

            HttpResponseMessage response = null;
            try
            {                
                //SHOW indicator
                downloadStarted?.Invoke(this, new EventArgs());
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.UserAgent.Clear();
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(new ProductHeaderValue("app")));
                EvletroLogger.i(LOG_TAG + "Downloading Networkplan " + plan.Key + " from " + plan.DownloadUrl);
                // Returns as soon as headers arrive, so the PDF body is streamed to disk in chunks
                // rather than held in memory.
                response = await client.GetAsync(new Uri(plan.DownloadUrl), HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException("Networkplan download failed with status " + (int)response.StatusCode);
                Stream stream = await response.Content.ReadAsStreamAsync();

                IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
                file.CreateFile("networkplans", plan.Key + ".pdf", false);
                
                var buffer = new byte[32768];
                using (var output = file.OpenFileForWrite("networkplans", plan.Key + ".pdf"))
                {
                    output.SetLength(0);
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Cancellation is checked once per chunk, before that chunk is written;
                        // bytes already written stay in the file.
                        token.ThrowIfCancellationRequested();
                        await output.WriteAsync(buffer, 0, read);
                    }
                    await output.FlushAsync();
                    output.Dispose();
                }
                EvletroLogger.i(LOG_TAG + "NetworkPlan downloaded");
                token.ThrowIfCancellationRequested();                
            }
            catch (OperationCanceledException)
            {
                EvletroLogger.i(LOG_TAG + " Networkplandownload cancelled");
                return 0;
            }
            catch (Exception e)
            {
                EvletroLogger.e(LOG_TAG + "Error while downloading Networkplan");
                EvletroLogger.e(e);
                if (!DependencyService.Get<INetworkInformation>(DependencyFetchTarget.GlobalInstance).HasInternetAccess())
                {
                    return -2;
                }
                else
                {
                    if(response != null)
                    {
                        // Example: a 403 response with content type application/pdf returns 403,
                        // while a 403 with an HTML body returns 404.
                        return response.Content.Headers.ContentType.MediaType.Equals("application/pdf") ? (int)response.StatusCode : 404;
                    }
                    else
                        return -2;
                }                
            }

            token.ThrowIfCancellationRequested();
                       
            // Marks the plan as current and gives the stored entry with the same key the same
            // stamp, so RequiresUpdate sees it; the definition is saved before downloadFinished
            // fires.
            plan.LastDownloadStamp = plan.ModificationStamp;
            NetworkPlan existingPlan = _networkPlans.FirstOrDefault((p) => p.Key.Equals(plan.Key));
            if (existingPlan != null)
                existingPlan.LastDownloadStamp = plan.ModificationStamp;
            await SaveNetworkPlanDefinition(_networkPlans);
            downloadFinished?.Invoke(this, new EventArgs());
            return (int)response.StatusCode;
        }

        /// <summary>
        /// Replaces _networkPlans with the saved list when the file is not empty. An empty file
        /// leaves the list as it is but still sets IsLoaded and raises OnLoaded. Serialization and
        /// missing-file errors are ignored silently, and other errors are logged; an error while
        /// reading skips setting IsLoaded and raising OnLoaded.
        /// </summary>
        public void LoadFromDefinition()
        {
            try
            { 
                IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
                Stream input = file.OpenFileForRead("networkplans", "networkplans_def.xml");

                if (input.Length > 0)
                {
                    // XmlDictionaryReaderQuotas.Max lifts the reader's size limits so large
                    // definitions with many plans can be read.
                    var dictionaryReader = XmlDictionaryReader.CreateTextReader(input, XmlDictionaryReaderQuotas.Max);

                    DataContractSerializer dcs = new DataContractSerializer(typeof(List<NetworkPlan>), "networkplans", typeof(NetworkPlan).Namespace);
                    List<NetworkPlan> plans = (List<NetworkPlan>)dcs.ReadObject(dictionaryReader, true);
                    dictionaryReader.Dispose();
                    _networkPlans = plans;
                    foreach (NetworkPlan plan in plans)
                    {
                        // The stamp is treated as milliseconds and converted to ticks counted from
                        // DateTime.MinValue; for example, 1000 gives 10,000,000 ticks.
                        EvletroLogger.v(LOG_TAG + string.Format("{0} modified: {1}", plan.Key, new DateTime(plan.ModificationStamp * TimeSpan.TicksPerMillisecond).ToString("yyyyMMdd-HHmm")));
                    }

                }
                input.Dispose();
                IsLoaded = true;
                if(OnLoaded!=null)
                {
                    OnLoaded.Invoke(this, new EventArgs());
                }

            }
            catch (SerializationException)
            { }
            catch (FileNotFoundException)
            { }
            catch (Exception e)
            {
                EvletroLogger.e(e);
            }
        }
    }
}
