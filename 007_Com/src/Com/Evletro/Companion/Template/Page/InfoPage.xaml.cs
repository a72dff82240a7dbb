using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Common.Util.Web;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Companion.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.UserEngagement;
using Com.Evletro.Common.Util.Analytics;

namespace Com.Evletro.Companion.Template.Page
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InfoPage : EvletroContentPage
	{
		private bool _onNavigatedToFinished;
		private string _infoPageSource;
		private bool _resetWebviewSource;
        private string _url;

        public InfoPage()
		{
			_analyticsPageName = "InfoPage";
			InitializeComponent();
            Init();
			SetNavigating();
			InitAutomationProperties();
		}

		private void Init()
		{
			if (AppConfig.Instance.InfoPage_ShowLicenceButton)
			{
				LicenceButton.Text = I18n.Get("LicenceButton");
				LicenceButton.Clicked += (object sender, EventArgs e) =>
				{
					NavigationManager.Instance.PushAsync(new LicencePage(), false);
				};
			}
			else
			{
				LicenceButton.IsVisible = false;
			}
		}

		private void InitAutomationProperties()
		{
			RootOverviewLayout.SetAutomationProperties("Info.Page");
			ImprintViewer.SetAutomationProperties("ImprintWebView");
			LicenceButton.SetAutomationProperties("InfoPage.LicenceButton");
		}


		/// <summary>
		/// Links are sorted in a fixed order: app scheme, Android PDF, then mail, phone and web
		/// links, which leave the app, and last, on iOS only, any other link after the first load.
		/// Cancelled links set _resetWebviewSource so the Navigated handler reloads the imprint
		/// afterwards.
		/// </summary>
		private void SetNavigating()
		{
			ImprintViewer.Navigating +=
				(s, e) =>
				{
					try
					{
						// Kept so LoadBackupImprint can tell whether the last link was mail or
						// phone, and leave the viewer hidden on return.
						_url = e.Url;
						var appInfo = DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.NewInstance);
						var data = "v" + appInfo.VersionName + ", " + appInfo.DeviceName + ", " +
								Device.RuntimePlatform + " v" + appInfo.OSVersion;
						// Example: "v2.1, Pixel, Android v13" becomes
						// "v2.1,%20Pixel,%20Android%20v13", so the result can stand inside the
						// query of the link.
						data = Uri.EscapeUriString(data);
						var linkText = e.Url.Replace("$(appinfo)", data);
						// Runs after the appinfo step, so this %26 is not escaped again and splits
						// query parameters instead of standing in a value.
						linkText = linkText.Replace("$(and)", "%26");
						linkText = linkText.Replace("$(osinfo)", Device.RuntimePlatform);

						// Built before any branch because several of them open it. A link that is
						// not a valid absolute URI throws here, and the outer catch ignores it, so
						// the web view follows it unchanged.
						Uri uri = new Uri(linkText);

						//Specifying a link with a uri scheme "myAppScheme://callback#/01" in the html file,
						//and opens it. The app scheme url (myAppScheme://callback#/) will be catched by this handler
						//after the AddressChanged occurs.
						//For example to open a QR code in another app (if that other app reacts with the same app scheme url
						//myAppScheme://callback#/).
						if (e.Url.StartsWith(DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.NewInstance).UriScheme,
							StringComparison.InvariantCulture))
						{
							// The scheme test uses e.Url, not the replaced linkText, but the link
							// opened is the one built from linkText.
							e.Cancel = true;
							_resetWebviewSource = true;
							Device.OpenUri(uri);
							return;
						}

						// This if statement is needed as soon as a pdf file should be opened.
						// The linkbutton has to contain the $pdfFile statement in config
						// Since Android 13 we can not read the storage file path any more,
						// so we are not able to open a pdf directly to the storage
						// path from the html element. We need to take the url element from the
						// href element an start it with device.openUri.
						else if (e.Url.Contains("$pdfFile") && Device.RuntimePlatform == "Android")
						{
							// Only cancels here. The Navigated handler splits the URL at
							// "$pdfFile" and opens the rest outside the app.
							e.Cancel = true;
							_resetWebviewSource = true;
							return;
						}

                        else if (linkText.StartsWith("mailto:", StringComparison.InvariantCulture) ||
                                 linkText.StartsWith("tel:", StringComparison.InvariantCulture))
						{
							if (Device.RuntimePlatform == "Android")
							{
								// Hidden so the web view is not seen while the mail or phone app
								// takes over. OnAppearing or the reload shows it again.
								ImprintViewer.IsVisible = false;
							}

							UserEngagementManager.Instance.HitTag(UserEngagementTags.INFOPAGE_SEND_EMAIL_CLICKED);
						}

						// Not an else branch, so mail and phone links, after being tagged above,
						// also reach this block and are opened here.
						if (linkText.StartsWith("mailto:", StringComparison.InvariantCulture) ||
						   linkText.StartsWith("tel:", StringComparison.InvariantCulture) ||
						   linkText.StartsWith("http:") ||
						   linkText.StartsWith("https:"))
						{
							e.Cancel = true;
							_resetWebviewSource = true;

							try
							{
								// UserTracking
								if (AppConfig.Instance.UseUserTrackingAnalyticsEvents)
								{
                                    // The first matching key wins, so a link holding both a mail
                                    // and a phone key is logged once, as mail.
                                    if (linkText.Contains(I18n.Get("UserTracking_TicketContact_Mail")))
									{
										AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.CONTACT_TICKETSHOP, new System.Collections.Generic.Dictionary<string, string>()
										{ { AnalyticsUserTrackingParameter.CONTACT_TYPE, "mail" } });
									}

                                    else if (linkText.Contains(I18n.Get("UserTracking_AppContact_Mail")))
									{
										AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.CONTACT_APP, new System.Collections.Generic.Dictionary<string, string>()
										{ { AnalyticsUserTrackingParameter.CONTACT_TYPE, "mail" } });
									}

                                    else if (linkText.Contains(I18n.Get("UserTracking_TicketContact_Phone")))
									{
										AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.CONTACT_TICKETSHOP, new System.Collections.Generic.Dictionary<string, string>()
										{ { AnalyticsUserTrackingParameter.CONTACT_TYPE, "phone" } });
									}

                                    else if (linkText.Contains(I18n.Get("UserTracking_AppContact_Phone")))
									{
										AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.CONTACT_APP, new System.Collections.Generic.Dictionary<string, string>()
										{ { AnalyticsUserTrackingParameter.CONTACT_TYPE, "phone" } });
									}
								}

								// The return is skipped when opening fails, so the iOS step below
								// may try to open the same URI again.
								Device.OpenUri(uri);
								return;
							}
							catch (Exception ex)
							{
								EvletroLogger.e(string.Format("URI could not be opened: {0}", ex.ToString()));
							}
						}
						// False until the first successful load, so the imprint page's own first
						// navigation is never cancelled.
						if (_onNavigatedToFinished)
						{
							//in any other case (html)
							if (Device.RuntimePlatform == "iOS")
							{
								// On iOS every other link after the first load is opened outside
								// the app, and the page stays on the imprint.
								e.Cancel = true;
								_resetWebviewSource = true;

								try
								{
									Device.OpenUri(uri);
								}
								catch (Exception ex)
								{
									EvletroLogger.e(string.Format("URI could not be opened: {0}", ex.ToString()));
								}
							}
						}
					}
					catch (Exception)
					{
					}
				};
			// On Android, a failed load or a cancelled link leads to a reload of the imprint. On
			// all platforms, a successful load marks the page as loaded, which arms the iOS step
			// in Navigating.
			ImprintViewer.Navigated += (object sender, WebNavigatedEventArgs e) =>
			{
				if (Device.RuntimePlatform == "Android")
				{
					if (e.Result == WebNavigationResult.Failure ||
						_resetWebviewSource)
					{
						if (e.Url.Contains("$pdfFile"))
						{
							ImprintViewer.IsVisible = false;

							string[] pagesplit = Regex.Split(e.Url, "\\$pdfFile");
							if (pagesplit.Length == 2)
							{
								Uri uri = new Uri(pagesplit[1]);
								try
								{
									Device.OpenUri(uri);
								}
								catch (Exception exc)
								{
									EvletroLogger.e("Device can not open the uri");
								}
							}

						}
						if (_resetWebviewSource)
						{
							_resetWebviewSource = false;
							// Cleared before reloading, so the reload's own navigation is not
							// taken for a link click.
							_onNavigatedToFinished = false;
							OpenImprint();
						}
					}
				}
				if (e.Result == WebNavigationResult.Success)
				{
					_onNavigatedToFinished = true;
				}
			};
		}

		public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
		{
			// Reset before each load so the first navigation of the reloaded page passes through.
			_onNavigatedToFinished = false;
			base.OnNavigatedTo(mode, previousPageType);
			OpenImprint();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// set imprint to visible here after redirect
			// (for instance when sending emails or opening web pages)
			ImprintViewer.IsVisible = true;

            // UserTracking
            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.CONTACT_SECTION);
        }

		private void OpenImprint()
		{
            // Runs in the background because loading the definition and checking files may block.
            // Every change to the view goes back through MainThreadHelper.
            Task.Run(() =>
            {
                string filename;

                Imprint imprint = null;
                var remoteImprintManager = new RemoteImprintManager();
                remoteImprintManager.LoadFromDefinition();
                var imprintList = remoteImprintManager.ImprintList;
                if (imprintList != null)
                {
                    foreach (var imp in imprintList)
                    {
                        // Needs both the key and the current language to match. If nothing
                        // matches, or the list is null, the bundled copy is used.
                        if ("imprint".Equals(imp.Key)
                            && (I18n.LANGUAGE.Equals(imp.Language)))
                        {
                            imprint = imp;
                            break;
                        }
                    }
                }

                if (imprint != null)
                {
                    try
                    {
                        filename = imprint.Key + ".html";
                        // The downloaded copy is looked for under
                        // "imprint/<language>/imprint.html" in the cache folder.
                        if (DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).FileExists("imprint/" + imprint.Language, filename))
                        {
                            MainThreadHelper.InvokeOnMainThread(() =>
                            {
                                IEvletroLocalWebViewSource localWebVievSource = DependencyService.Get<IEvletroLocalWebViewSource>(DependencyFetchTarget.NewInstance);
                                // Worked out on every platform, although iOS sets its own
                                // HtmlWebViewSource below.
                                _infoPageSource = localWebVievSource.Get(RootFolderType.LOCAL_FOLDER, filename, new String[] { "imprint", imprint.Language });

                                //on iOS we support relative links within the html file
                                //in combination with a html file we have to read the content and
                                //create a source object with explicit baseUrl for relative links support
                                if (Device.RuntimePlatform == "iOS")
                                {
                                    StringBuilder fileDir = new StringBuilder();
                                    fileDir.Append("imprint");
                                    fileDir.Append("/");
                                    fileDir.Append(imprint.Language);
                                    fileDir.Append("/");
                                    String htmlData = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).ReadTextFromFile(fileDir.ToString(), filename, CompanionAppConfig.Instance.ImprintEncoding);

                                    //enable device width scrolling on iOS platform for imprint
                                    //due to viewport issues with embedded html
                                    htmlData = "<meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no'>" + htmlData;

                                    HtmlWebViewSource source = new HtmlWebViewSource();
                                    // Example: a cache base URL plus "/imprint/de", so relative
                                    // links in the HTML resolve next to the file.
                                    source.BaseUrl = localWebVievSource.GetBaseURL(RootFolderType.LOCAL_FOLDER) +
                                                        "/imprint/" + imprint.Language;
                                    source.Html = htmlData;
                                    ImprintViewer.Source = source;
                                }
                                else
                                {
                                    ImprintViewer.Source = _infoPageSource;
                                }

                                ImprintViewer.IsVisible = true;
                            });
                        }
                        else {
                            EvletroLogger.d("Imprint file not found. Loading backup...");
                            // Runs on the background task, and LoadBackupImprint moves to the main
                            // thread itself.
                            LoadBackupImprint();
                        }
                    }
                    catch (Exception e)
                    {
                        EvletroLogger.d("Error reading imprint file. Loading backup...");
                        LoadBackupImprint();
                    }
                } else {
                    EvletroLogger.d("No matching imprint has been found. Loading backup...");
                    LoadBackupImprint();
                }
			});
		}

		private void LoadBackupImprint() {
			MainThreadHelper.InvokeOnMainThread(() =>
			{
				// A null or "sys" setting means the device language, so the bundled file comes
				// from "imprint/<lang>".
				String lang = ProfileManager.Instance.GetAppSetting(AppConfig.Instance.SettingsLanguageKey) as String;
				//sys setting means automatic
				if (lang == null || lang.Equals("sys"))
				{
					lang = DependencyService.Get<ILocale>().GetDeviceLanguage();
				}

				IEvletroLocalWebViewSource localWebVievSource = DependencyService.Get<IEvletroLocalWebViewSource>(DependencyFetchTarget.NewInstance);
				_infoPageSource = localWebVievSource.Get(RootFolderType.INSTALL_FOLDER, "imprint.html", new String[] { "imprint/" + lang });

				//on iOS we support relative links within the html file
				//in combination with a html file we have to read the content and
				//create a source object with explicit baseUrl for relative links support
				if (Device.RuntimePlatform == "iOS")
				{
                    StringBuilder fileDir = new StringBuilder();
                    fileDir.Append("imprint");
                    fileDir.Append("/");
                    fileDir.Append(lang);
                    fileDir.Append("/");
                    String htmlData = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).ReadTextFromAssetFile(fileDir.ToString(), "imprint.html", CompanionAppConfig.Instance.ImprintEncoding);

					//enable device width scrolling on iOS platform for imprint
                    //due to viewport issues with embedded html
                    htmlData = "<meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no'>" + htmlData;

                    HtmlWebViewSource source = new HtmlWebViewSource();
                    source.BaseUrl = localWebVievSource.GetBaseURL(RootFolderType.INSTALL_FOLDER) + 
                                        "/imprint/" + lang;
                    source.Html = htmlData;
                    ImprintViewer.Source = source;
				}
				else
				{
					ImprintViewer.Source = _infoPageSource;
				}


				//needed for url after opening mail or tel.
				//needed for first visit
				if ((_url != null && !(_url.StartsWith("mailto:") || _url.StartsWith("tel:"))) || _url == null)
				{
					ImprintViewer.IsVisible = true;
				}

				//reset url it should be not caught later
				_url = null;
			});
		}
	}
}
