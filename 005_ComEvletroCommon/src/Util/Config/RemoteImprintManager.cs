/*
 * Keeps local HTML copies of remote imprint pages in step with a list of Imprint entries. The list
 * is saved as XML in imprint/imprint_def.xml, and each page is stored as
 * imprint/<Language>/<Key>.html. LoadFromDefinition fills ImprintList with the stored state.
 * TryUpdateImprintList skips days already checked and compares an incoming list against
 * ImprintList. It downloads new or newer pages, deletes pages no longer listed and saves the
 * incoming list. It then checks undated entries one after another with If-Modified-Since requests.
 * Timestamps are milliseconds derived from local DateTime ticks.
 */
namespace Com.Evletro.Common.Util.Config
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.IO;
	using System.Runtime.Serialization;
	using System.Xml;
	using Com.Evletro.Common.Extensions;
	using Com.Evletro.Common.Util.Storage;
	using Com.Evletro.Common.Profile;
	using System.Net.Http;
	using Xamarin.Forms;

	/// <summary>
	/// Wird ein Imprint in per *.action in der assetlist nicht gelistet aber über http angefragt, so wird dieses wieder gelöscht.
	/// </summary>
	public class RemoteImprintManager 
	{
		/// <summary>
		/// Gets or sets the imprint list.
		/// </summary>
		/// <value>The imprint list.</value>
		public List<Imprint> ImprintList { get; set; } = new List<Imprint>();

		/// <summary>
		/// Gets a value indicating whether the imprint manager has already been loaded or not.
		/// </summary>
		/// <value><c>true</c> if is loaded; otherwise, <c>false</c>.</value>
		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Occurs when on loaded.
		/// </summary>
		public event EventHandler OnLoaded;

		/// <summary>
		/// The folder and definition file are prepared so LoadFromDefinition can open them;
		/// IsLoaded stays false until that load runs.
		/// </summary>
		public RemoteImprintManager()
		{
			var file = Xamarin.Forms.DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
			file.CreateFolders("imprint");
			file.CreateFile("imprint", "imprint_def.xml", false);

			IsLoaded = false;
		}

		public void LoadFromDefinition()
		{
			try
			{
				Stream stream = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("imprint", "imprint_def.xml");
				// An empty definition file leaves ImprintList as it is.
				if (stream.Length > 0)
				{
					XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max);
					List<Imprint> imprintList = (List<Imprint>)new DataContractSerializer(typeof(List<Imprint>), "imprintList", typeof(Imprint).Namespace).ReadObject(reader, true);
					reader.Dispose();
					this.ImprintList = imprintList;

					foreach (Imprint imprint in imprintList)
					{
						// Stored milliseconds are multiplied back to ticks to rebuild the DateTime
						// for the log.
						EvletroLogger.d(String.Format("{0} modified: {1}",imprint.Key, new DateTime(imprint.ModificationTimestamp*TimeSpan.TicksPerMillisecond).ToString("yyyyMMdd-HHmm")));
					}
				}
				stream.Dispose();
			}
			catch (SerializationException)
			{
				/// Not handled.
			}
			catch (FileNotFoundException)
			{
				/// Not handled.
			}
			catch (Exception e)
			{
				EvletroLogger.w("", e);
			}
			// Reached after success and after any caught error, so IsLoaded and OnLoaded report
			// that loading finished, not that it succeeded.
			IsLoaded = true;
			if (OnLoaded != null)
			{
				OnLoaded(this, new EventArgs());
			}
		}

		private async System.Threading.Tasks.Task<bool> SaveDefinition(List<Imprint> imprintList)
		{
			EvletroLogger.d("Saving imprint definition file");

			using (Stream stream = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("imprint", "imprint_def.xml"))
			{
				// Truncating first keeps a shorter XML document from leaving old bytes at its end.
				// The root name and namespace must match the reader in LoadFromDefinition.
				stream.SetLength(0);
				DataContractSerializer serializer = new DataContractSerializer(typeof(List<Imprint>), "imprintList", typeof(Imprint).Namespace);
				serializer.WriteObject(stream,imprintList);
				await stream.FlushAsync();
				stream.Dispose();
			}
			return true;
		}

		public void TryUpdateImprintList(List<Imprint> imprintList)
		{
			// The setting holds DateTime ticks as a string; seeding it with yesterday lets the
			// first run go ahead.
			if (!ProfileManager.Instance.HasAppSetting("remote_imprint_check_timestamp"))
				ProfileManager.Instance.AddAppSetting("remote_imprint_check_timestamp", DateTime.Today.AddDays(-1).Ticks.ToString());

			if(ProfileManager.Instance.HasAppSetting("remote_imprint_check_timestamp") && new DateTime(long.Parse((string)ProfileManager.Instance.GetAppSetting("remote_imprint_check_timestamp", null))).IsSameDay(DateTime.Now))
			{
				// Do not check imprints if imprint have already been checked today
				return;
			}

			// Starts with every stored imprint. Each incoming one that List.Remove finds by Equals
			// is taken out, so what remains are stored imprints missing from the new list.
			List<Imprint> imprintsToDelete = new List<Imprint>(ImprintList);
			List<Imprint> ifModifiedSinceImprints = new List<Imprint>();
			List<Imprint> imprintsToSave = new List<Imprint>();
			foreach(Imprint currentImprint in imprintList)
			{
				Imprint matchingImprint = ImprintList.FirstOrDefault(p => p.Equals(currentImprint));

				// New or newer entries are downloaded outright. An incoming -1, meaning no known
				// time, is replaced by the current time in milliseconds, Now.Ticks / 10000.
				if(matchingImprint == null || matchingImprint.ModificationTimestamp < currentImprint.ModificationTimestamp)
				{
					EvletroLogger.i("Imprint needs to be updated: " + currentImprint.Key + " " + currentImprint.Language);

					if(currentImprint.ModificationTimestamp == -1)
					{
						currentImprint.ModificationTimestamp = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
					}

					imprintsToSave.Add(currentImprint);
					imprintsToDelete.Remove(currentImprint);
				}
				else if(currentImprint.ModificationTimestamp == -1)
				{
					if(matchingImprint != null && matchingImprint.ModificationTimestamp > -1)
					{
						currentImprint.ModificationTimestamp = matchingImprint.ModificationTimestamp;
					}
					else
					{
						currentImprint.ModificationTimestamp = DateTime.MinValue.Ticks / TimeSpan.TicksPerMillisecond;
					}

					EvletroLogger.i("Imprint update depends on ifmodifiedsince statement: " + currentImprint.Key + " " + currentImprint.Language);

					ifModifiedSinceImprints.Add(currentImprint);
					imprintsToDelete.Remove(currentImprint);
				}
				else
				{
					EvletroLogger.i("Imprint will be kept as it is: " + currentImprint.Key + " " + currentImprint.Language);
					imprintsToDelete.Remove(currentImprint);
				}
			}

			// Runs in the background, so the caller returns at once. If a download fails, nothing
			// is deleted, neither the definition nor the check time is saved, and the next call
			// retries the same day; files already written stay.
			System.Threading.Tasks.Task.Run(async() =>
			{
				bool success = await DownloadImprints(imprintsToSave);
				if(!success)
				{
					EvletroLogger.i("RemoteImprintManager -  something went wrong downloading an imprint. Abort.");
					return;
				}

				DeleteImprints(imprintsToDelete);
				await SaveDefinition(imprintList);

				// ifModifiedSinceImprints holds the same objects as imprintList. Timestamps
				// changed by the conditional checks therefore land in ImprintList, which the final
				// save in DownloadIfModifiedSinceImprints writes.
				ImprintList = imprintList;

				if (ifModifiedSinceImprints.Count > 0)
				{
					DownloadIfModifiedSinceImprints(ifModifiedSinceImprints);
				}
				else
				{
					ProfileManager.Instance.AddAppSetting("remote_imprint_check_timestamp", Convert.ToString(DateTime.Now.Ticks));
				}
			});
		}

		private void DeleteImprints(List<Imprint> imprintList)
		{
			IFile fileProvider = Xamarin.Forms.DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);

			// Each deletion is tried on its own, and failures are swallowed so one missing file
			// does not stop the rest.
			foreach (Imprint imprint in imprintList)
			{
				try
				{
					EvletroLogger.i("Deleting Imprint: " + imprint.Key + " " + imprint.Language);
					fileProvider.DeleteFile("imprint/" + imprint.Language,imprint.Key+".html");
				}
				catch(FileNotFoundException)
				{
				}
				catch(Exception)
				{
				}
			}
		}

		/// <summary>
		/// Handles the queue one imprint at a time: it removes the head and recurses from the
		/// response callback, so requests never overlap. When the queue is empty, it saves
		/// ImprintList and records the check time.
		/// </summary>
		private void DownloadIfModifiedSinceImprints(List<Imprint> ifModifiedSinceImprints)
		{
			if(ifModifiedSinceImprints == null || ifModifiedSinceImprints.Count == 0)
			{
				SaveDefinition(ImprintList).ConfigureAwait(false).GetAwaiter().GetResult();
				ProfileManager.Instance.AddAppSetting("remote_imprint_check_timestamp", Convert.ToString(DateTime.Now.Ticks));
				return;
			}
			
			Imprint currentImprint = ifModifiedSinceImprints[0];
			ifModifiedSinceImprints.RemoveAt(0);

			HttpWebRequest request = WebRequest.CreateHttp(currentImprint.Url);

			if (request.Headers == null)
			{
				request.Headers = new WebHeaderCollection();
			}

			// The stored value is local time, so it is converted to UTC before the "r" pattern
			// adds its GMT suffix.
			request.Headers[HttpRequestHeader.IfModifiedSince] = new DateTime(currentImprint.ModificationTimestamp * TimeSpan.TicksPerMillisecond, DateTimeKind.Local).ToUniversalTime().ToString("r");

			request.Headers[HttpRequestHeader.CacheControl] = "no-cache";

			EvletroLogger.d("Checking lastmodified date of " + currentImprint.Key + " " + currentImprint.Language);

			request.BeginGetResponse(
			result =>
			{
				HttpWebRequest req = result.AsyncState as HttpWebRequest;
			
				DateTime lastModifiedDate = DateTime.Now;
				if (req != null)
				{
					bool requestImprint = false;
					long previousTimestamp = currentImprint.ModificationTimestamp;

					Int32 responseCode = 0;

					// A WebException from a failed request leaves responseCode 0 and
					// requestImprint false, so this imprint is skipped but the chain goes on.
					try
					{
						HttpWebResponse response = (HttpWebResponse)req.EndGetResponse(result);

						responseCode = (int)response.StatusCode;

						if (responseCode == 200)
						{
							if(response.Headers.AllKeys.Contains("Last-Modified") || response.Headers.AllKeys.Contains("last-modified"))
							{
								string lastModified = response.Headers.AllKeys.Contains("Last-Modified")
									? response.Headers["Last-Modified"]
									: response.Headers["last-modified"];

								// DateTime.Parse turns a GMT Last-Modified value into local time,
								// which matches the basis of the stored timestamps compared below.
								lastModifiedDate = DateTime.Parse(lastModified);

								if (lastModifiedDate.Ticks > currentImprint.ModificationTimestamp * TimeSpan.TicksPerMillisecond)
								{
									currentImprint.ModificationTimestamp = lastModifiedDate.Ticks / TimeSpan.TicksPerMillisecond;

									EvletroLogger.i("New Imprint available, ResponseCode=" + responseCode.ToString() + "LastModifiedDate=" + lastModified);
									requestImprint = true;
								}
								else
								{
									EvletroLogger.i("No Imprint available, ResponseCode=" + responseCode.ToString() + "LastModifiedDate=" + lastModified);
								}
							}
							else
							{
								// Without Last-Modified, the imprint is treated as changed and
								// stamped with the current local time.
								currentImprint.ModificationTimestamp = lastModifiedDate.Ticks / TimeSpan.TicksPerMillisecond;

								EvletroLogger.i("New Imprint available, ResponseCode=" + responseCode.ToString());
								requestImprint = true;
							}
						}
						response.Dispose();
					}
					catch (WebException e)
					{
						e.Response?.Dispose();
						EvletroLogger.w("", e);
					}
					if (requestImprint)
					{
						// The callback is synchronous, so it blocks on the download before the
						// next imprint. On failure, the old timestamp is restored so a later check
						// retries.
						if (!DownloadImprint(currentImprint).ConfigureAwait(false).GetAwaiter().GetResult())
						{
							currentImprint.ModificationTimestamp = previousTimestamp;
						}
					}
					else
					{
						switch (responseCode)
						{
							case 0:
							case 200:
								break;
							default:
								EvletroLogger.i("No Imprint available, ResponseCode=" + responseCode.ToString());
								break;
						}
					}

					DownloadIfModifiedSinceImprints(ifModifiedSinceImprints);
				}

			}, request);
		}

		private async System.Threading.Tasks.Task<bool> DownloadImprint(Imprint imprint)
		{
			try
			{
				// Each download uses a fresh client that sends user agent "app" and no-cache.
				HttpClient client = new HttpClient();
				client.DefaultRequestHeaders.UserAgent.Clear();
				client.DefaultRequestHeaders.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue(new System.Net.Http.Headers.ProductHeaderValue("app")));

				client.DefaultRequestHeaders.CacheControl = System.Net.Http.Headers.CacheControlHeaderValue.Parse("no-cache");

				EvletroLogger.i("Downloading Imprint " + imprint.Key + " from " + imprint.Url);

				System.IO.Stream stream = await client.GetStreamAsync(new Uri(imprint.Url));


				IFile fileProvider = Xamarin.Forms.DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
				fileProvider.CreateFolders("imprint/" + imprint.Language);

				fileProvider.CreateFile("imprint/" + imprint.Language, imprint.Key + ".html", false);


				/// using directive disposes the stream when leaving the block.
				byte[] buffer = new byte[32768];
				using (Stream output = fileProvider.OpenFileForWrite("imprint/" + imprint.Language, imprint.Key + ".html"))
				{
					output.SetLength(0);
					int read;
					// The target is truncated and the response is copied in 32 KB chunks, so a
					// shorter page fully replaces a longer one.
					while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						await output.WriteAsync(buffer, 0, read);
					}
					await output.FlushAsync();
					output.Dispose();
				}

				EvletroLogger.i("Imprint saved");
				return true;
			}
			catch (Exception e)
			{
				// Any network or file failure is logged and reported as false rather than thrown.
				EvletroLogger.w("Error saving imprint " + imprint.Key + " " + imprint.Language, e);
			}
			return false;
		}

		private async System.Threading.Tasks.Task<bool> DownloadImprints(List<Imprint> imprintList)
		{
			// Stops at the first failure; imprints written before it remain on disk.
			foreach (Imprint imprint in imprintList)
			{
				if (!await DownloadImprint(imprint))
				{
					return false;
				}
			}
			return true;
		}
	}
}
