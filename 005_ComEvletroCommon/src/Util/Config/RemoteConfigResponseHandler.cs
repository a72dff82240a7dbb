/*
 * Reads a remote XML configuration from a stream and writes its values into an AppConfig and
 * several shared singletons. ParseResponse walks the XML with an XmlReader, passes each opened and
 * closed element that is not self-closing to StartElement or EndElement, and keeps the latest text
 * node in _innerText. StartElement creates the object or list that a section fills, and EndElement
 * picks the target by the full element path and copies the collected text into it; closing a
 * section's own element commits the object. The fields carry that state between the two methods,
 * so values that depend on a sibling (a language, a key or a label) must come after that sibling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Com.Evletro.Common.Efa.Http;
using Com.Evletro.Common.Feedback;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util.Config
{
    /// <summary>
    /// Most values land in the AppConfig passed in, but message-of-the-day URLs and booking
    /// settings go to AppConfig.Instance, and version requirements, test URLs and showDtTicket go
    /// to ProfileManager or GlobalDataManager.
    /// </summary>
    public class RemoteConfigResponseHandler : AbstractEFAResponseHandler
	{
		#region vars
		/// <summary>
		/// Built in StartElement as a copy of the "Efa1" entry of AppConfig.Instance, so any field
		/// the XML leaves out keeps Efa1's value.
		/// </summary>
		private AppConfig.EfaConfig _currentEfa;
		/// <summary>
		/// Reset to null when each efaConfig opens; if it is still null when the section closes,
		/// the whole entry is dropped.
		/// </summary>
		private string _currentEfaKey;
		private EvletroGisObjectManagerConfiguration _currentMapGISConfiguration;
		private Imprint _currentImprint;
		/// <summary>
		/// Set to null after each networkPlan is committed, so a child element outside a
		/// networkPlan section throws and is logged in EndElement.
		/// </summary>
		private NetworkPlan _currentNetworkPlan;
		// general language string
		private string _currentLanguage;

		// for dynamic TEXTS
		// could also be an ID used for the dynamicTexts LanguageID. Can be used always for connnecting a language to a item
		private string _currentKey;

		// only for the messageOfTheDaySidebar
		private string _currentPlatform;
		/// <summary>
		/// Neither this nor _currentPlatform is cleared between sidebars, so a sidebar that omits
		/// one inherits the value from the sidebar before it.
		/// </summary>
		private string _currentUrl;
		/// <summary>
		/// Remembers the last category label so that the following email element can fill that
		/// dictionary entry.
		/// </summary>
		private string _currentCategorieLabel;

		// for custom custom Params
		private string _currentCustomParameterName;
		/// <summary>
		/// The name and the value are not reset for each p either; a p without a value is added
		/// with the previous p's value.
		/// </summary>
		private string _currentCustomParameterValue;

		private AppConfig _config;
		/// <summary>
		/// Created when tags opens and handed to the config when tags closes. A self-closing
		/// &lt;tags/&gt; reaches neither method and leaves the old whitelist in place.
		/// </summary>
		private List<string> _userEngagementTagWhiteList;
		/// <summary>
		/// Created for each feedbackConfig section and saved on its own when that section closes,
		/// not through _config.
		/// </summary>
		private FeedbackConfig _feedbackConfig;

		#endregion

		#region override
		public override string Name
		{
			get
			{
				return "RemoteConfigResponseHandler";
			}
		}
		#endregion

		/// <summary>
		/// Keeps a reference to the target config; parsing fills it in place rather than building a
		/// new one.
		/// </summary>
		public RemoteConfigResponseHandler(AppConfig config)
		{
			_config = config;
		}

		#region override abstract

		/// <summary>
		/// The stream is read forward only once, and all effects happen during this call.
		/// </summary>
		public override void ParseResponse(Stream inputStream)
		{
			// DTDs are ignored rather than processed, and whitespace-only and comment nodes are
			// skipped, so only real text reaches _innerText.
			var settings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Ignore,
				IgnoreWhitespace = true,
				IgnoreComments = true
			};

			using (var reader = XmlReader.Create(inputStream, settings))
			{
				while (reader.Read())
				{
					// An abort stops the loop at once. EndDocument is not called and the stream is
					// not disposed here.
					if (_isAborting)
					{
						return;
					}

					// IsEmptyElement is true only for self-closing elements such as <label/>.
					// These produce neither a start nor an end call and do not change the path, so
					// a self-closing element sets no value.
					if (!reader.IsEmptyElement)
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								StartElement(reader.LocalName, reader.Name);
								break;
							case XmlNodeType.EndElement:
								EndElement(reader.LocalName, reader.Name);
								break;
							case XmlNodeType.Text:
								// Only plain text nodes are kept, and each one replaces the
								// previous. StartElement clears this text, so an element written
								// as <label></label> yields "".
								_innerText = reader.Value;
								break;
						}
					}
				}

				EndDocument();
			}

			try
			{
				if (inputStream != null)
				{
					// Dispose failures are swallowed because the parsed values are already
					// applied.
					inputStream.Dispose();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The path checks run before the base call, while _currentPath still ends with the element
		/// being closed, for example "/config/efaConfig/label" when &lt;/label&gt; arrives.
		/// </summary>
		protected override void EndElement(string localName, string name)
		{
			// One try covers each element. A bad value, such as non-numeric waitStarts text for
			// int.Parse, is logged and skipped, and base.EndElement still runs so the path stays
			// in step.
			try
			{
				if (_currentPath.Equals("/config/efaConfig"))
				{
					if (_currentEfaKey != null)
					{
						// A later efaConfig with the same key replaces the earlier one, whether it
						// came from this response or was already in the config.
						if (_config.EfaConfigs.ContainsKey(_currentEfaKey))
						{
							_config.EfaConfigs.Remove(_currentEfaKey);
						}
						_config.EfaConfigs.Add(_currentEfaKey, _currentEfa);
					}
				}
				else if (_currentPath.Equals("/config/efaConfig/key"))
				{
					_currentEfaKey = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/label"))
				{
					_currentEfa.Label = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/isPublic"))
				{
					// Compared case-insensitively: "True" and "TRUE" give true, and any other
					// text, including "", gives false.
					_currentEfa.IsPublic = _innerText.ToLower().Equals("true");
				}
				else if (_currentPath.Equals("/config/efaConfig/baseURL"))
				{
					_currentEfa.BaseUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/tripRequestBaseUrl"))
				{
					_currentEfa.TripRequest_BaseUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/departureRequestBaseUrl"))
				{
					_currentEfa.DepartureRequest_BaseUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/addInfoBaseUrl"))
				{
					_currentEfa.AddInfo_BaseUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/pushNotificationBaseUrl"))
				{
					_currentEfa.EvletroPushNotification_BaseUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/stopSurroundingMapURL"))
				{
					_currentEfa.SurroundingMaps_BaseUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/tariffRegionGIS_BaseUrl"))
				{
					_currentEfa.TariffRegionGIS_BaseUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/encodingURL"))
				{
					_currentEfa.URLEncoding = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/encodingXML"))
				{
					_currentEfa.XMLEncoding = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/stopFinderRequestAdditionalParameters"))
				{
					_currentEfa.StopFinderRequest_AdditionalParameters = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/tripRequestAdditionalParameters"))
				{
					_currentEfa.TripRequest_AdditionalParameters = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/departureRequestAdditionalParameters"))
				{
					_currentEfa.DepartureRequest_AdditionalParameters = _innerText;
				}
				else if (_currentPath.Equals("/config/efaConfig/lineFinderRequestAdditionalParameters"))
				{
					_currentEfa.LineFinderRequest_AdditionalParameters = _innerText;
				}
				else if (_currentPath.Equals("/config/mapGisConfig/key"))
				{
					_currentMapGISConfiguration.Key = _innerText;
				}
				else if (_currentPath.Equals("/config/mapGisConfig/mapURL"))
				{
					_currentMapGISConfiguration.MapUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/mapGisConfig/mapName"))
				{
					_currentMapGISConfiguration.MapName = _innerText;
				}
				else if (_currentPath.Equals("/config/mapGisConfig"))
				{
					// Entries without a key are dropped. The list is appended to and never cleared
					// here, so configurations from earlier parses remain.
					if (_currentMapGISConfiguration != null && _currentMapGISConfiguration.Key != null)
					{
						// New list to store the EvletroGisObjectManagerConfiguration available for this app
						if (_config.Map_Remote_GISConfigurations == null)
						{
							_config.Map_Remote_GISConfigurations = new List<EvletroGisObjectManagerConfiguration>();
						}
						_config.Map_Remote_GISConfigurations.Add(_currentMapGISConfiguration);
					}
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan"))
				{
					_config.NetworkPlans.Add(_currentNetworkPlan);
					_currentNetworkPlan = null;
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/key"))
				{
					_currentNetworkPlan.Key = _innerText;
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/label"))
				{
					_currentNetworkPlan.SetLabel(_innerText);
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/description"))
				{
					_currentNetworkPlan.SetDescription(_innerText);
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/url"))
				{
					_currentNetworkPlan.DownloadUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/modificationTimestamp"))
				{
					_currentNetworkPlan.ModificationStamp = DateTimeHelper.ParseDate(_innerText);
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/officialModificationTimestamp"))
				{
					_currentNetworkPlan.OfficialModificationStamp = DateTimeHelper.ParseDate(_innerText);
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/thumbnailUrl"))
				{
					_currentNetworkPlan.ThumbnailUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/download") || _currentPath.Equals("/config/networkPlans/networkPlan/netplan_download"))
				{
					// Both element names feed the same property, so whichever appears later in a
					// networkPlan wins.
					_currentNetworkPlan.DownloadType = _innerText;
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/i18n/language"))
				{
					// StartElement resets the language to null whenever an i18n element opens, so
					// a label or description must follow its language element inside the same
					// i18n.
					_currentLanguage = _innerText;
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/i18n/label"))
				{
					// Without a language element before it, the label is passed with a null
					// language.
					_currentNetworkPlan.SetLabel(_innerText, _currentLanguage);
				}
				else if (_currentPath.Equals("/config/networkPlans/networkPlan/i18n/description"))
				{
					_currentNetworkPlan.SetDescription(_innerText, _currentLanguage);
				}
				else if (_currentPath.Equals("/config/imprintList/imprint"))
				{
					_config.Imprints.Add(_currentImprint);
					_currentImprint = null;
				}
				else if (_currentPath.Equals("/config/imprintList/imprint/key"))
				{
					_currentImprint.Key = _innerText;
				}
				else if (_currentPath.Equals("/config/imprintList/imprint/url"))
				{
					_currentImprint.Url = _innerText;
				}
				else if (_currentPath.Equals("/config/imprintList/imprint/modificationTimestamp"))
				{
					// "-1" leaves the timestamp at the Imprint's default instead of parsing it.
					if (!"-1".Equals(_innerText))
					{
						_currentImprint.ModificationTimestamp = DateTimeHelper.ParseDate(_innerText);
					}
				}
				else if (_currentPath.Equals("/config/imprintList/imprint/i18n/language"))
				{
					_currentImprint.Language = _innerText;
				}
				else if (_currentPath.Equals("/config/dynamicTexts/text/language"))
				{
					// Not reset per text element, so a text without a language element uses the
					// language of the text before it.
					_currentLanguage = _innerText;
				}
				else if (_currentPath.Equals("/config/dynamicTexts/text/key"))
				{
					_currentKey = _innerText;
				}
				else if (_currentPath.Equals("/config/dynamicTexts/text/value"))
				{
					// Both language and key must come before value in each text element, because
					// the override is applied as soon as value closes.
					Com.Evletro.Common.I18n.I18n.SetDynamicOverride(_currentLanguage, _currentKey, _innerText);
				}
				else if (_currentPath.Equals("/config/features/rating/title"))
				{
					_config.AppRatingHelper.Config.Title = _innerText;
				}
				else if (_currentPath.Equals("/config/features/rating/message"))
				{
					_config.AppRatingHelper.Config.Message = _innerText;
				}
				else if (_currentPath.Equals("/config/features/rating/titles/now"))
				{
					_config.AppRatingHelper.Config.NowTitle = _innerText;
				}
				else if (_currentPath.Equals("/config/features/rating/titles/later"))
				{
					_config.AppRatingHelper.Config.LaterTitle = _innerText;
				}
				else if (_currentPath.Equals("/config/features/rating/titles/never"))
				{
					_config.AppRatingHelper.Config.NeverTitle = _innerText;
				}
				else if (_currentPath.Equals("/config/features/rating/resetDate"))
				{
					_config.AppRatingHelper.Config.RemoteResetDate = DateTimeHelper.ParseDate(_innerText);
				}
				else if (_currentPath.Equals("/config/features/rating/waitStarts"))
				{
					// int.Parse throws on empty or non-numeric text. The catch below logs it and
					// WaitStarts keeps its previous value.
					_config.AppRatingHelper.Config.WaitStarts = int.Parse(_innerText);
				}
				else if (_currentPath.Equals("/config/features/rating/enabled"))
				{
					_config.AppRatingHelper.Config.RemoteEnabled = _innerText.ToLower().Equals("true");
				}
				else if (_currentPath.Equals("/config/features/userengagement/tool"))
				{
					// Empty text turns into null and other text is lower-cased, so "Braze" and
					// "braze" are stored the same way. The log line shows the raw text.
					_config.UserEngagementTool = _innerText == null || _innerText.Length == 0 ? null : _innerText.ToLower();
					EvletroLogger.v("UserEngageMent tool parsed from remote config: " + _innerText);
				}
				else if (_currentPath.Equals("/config/features/userengagement/tags/tag"))
				{
					_userEngagementTagWhiteList.Add(_innerText);
				}
				else if (_currentPath.Equals("/config/features/userengagement/tags"))
				{
					_config.UserEngagementTool_TagWhitelist = _userEngagementTagWhiteList;
				}
				else if (_currentPath.Equals("/config/features/messageOfTheDayList/messageOfTheDaySidebar"))
				{
					//parse MessageOfTheDay Url only available for the relevant platform
					if (Device.RuntimePlatform == _currentPlatform)
					{
						// The dictionary key is the lower-cased key followed by the language as
						// written: key "News" with language "de" gives "newsde". An existing entry
						// is overwritten.
						if (AppConfig.Instance.MessageOfTheDayUrl.ContainsKey((_currentKey.ToLower() + _currentLanguage)))
						{
							AppConfig.Instance.MessageOfTheDayUrl[_currentKey.ToLower() + _currentLanguage] = _currentUrl;
						}
						else
						{
							AppConfig.Instance.MessageOfTheDayUrl.Add((_currentKey.ToLower() + _currentLanguage), _currentUrl);
						}
					}
				}
				else if (_currentPath.Equals("/config/features/messageOfTheDayList/messageOfTheDaySidebar/key"))
				{
					_currentKey = _innerText;
				}
				else if (_currentPath.Equals("/config/features/messageOfTheDayList/messageOfTheDaySidebar/platform"))
				{
					_currentPlatform = _innerText;
				}
				else if (_currentPath.Equals("/config/features/messageOfTheDayList/messageOfTheDaySidebar/i18n/language"))
				{
					_currentLanguage = _innerText;
				}
				else if (_currentPath.Equals("/config/features/messageOfTheDayList/messageOfTheDaySidebar/url"))
				{
					_currentUrl = _innerText;
				}
				else if (_currentPath.Equals("/config/features/ticketing/singleTicketIdentifier"))
				{
					_config.Ticket_SingleTicketIdentifier = _innerText;
				}
				else if (_currentPath.Equals("/config/features/map/clearCacheDate"))
				{
					_config.Map_ClearCacheDate = DateTimeHelper.ParseDate(_innerText);
				}
				else if (_currentPath.Equals("/config/features/feedbackConfig/officialModificationTimestamp"))
				{
					_feedbackConfig.OfficialModificationStamp = DateTimeHelper.ParseDate(_innerText);
				}
				else if (_currentPath.Equals("/config/features/feedbackConfig/defaultRecipients/email"))
				{
					_feedbackConfig.DefaultRecipients.Add(_innerText);
				}
				else if (_currentPath.Equals("/config/features/feedbackConfig/categories/categorie/label"))
				{
					_currentCategorieLabel = _innerText;
					// Add throws on a repeated label. The catch logs it, but
					// _currentCategorieLabel is already set, so the next email overwrites the
					// earlier entry for that label.
					_feedbackConfig.Categories.Add(_innerText, null);
				}
				else if (_currentPath.Equals("/config/features/feedbackConfig/categories/categorie/email"))
				{
					_feedbackConfig.Categories[_currentCategorieLabel] = _innerText;
				}
				else if (_currentPath.Equals("/config/features/feedbackConfig"))
				{
					// Persisted as soon as the section closes, independently of how the rest of
					// the document parses.
					_feedbackConfig.Save();
				}
				else if (_currentPath.Equals("/config/features/enableOnlineBooking"))
				{
					// TryParse accepts "true" or "false" in any case. For any other text it writes
					// false into the field, which disables online booking.
					Boolean.TryParse(_innerText, out AppConfig.Instance.BookingOnDemandConfig.Booking_EnableOnlineBooking);
				}
				else if (_currentPath.Equals("/config/features/testUrls/bookingOnDemand/bookingBaseUrl"))
				{
					// These test URLs are written straight into global storage, overwriting
					// earlier values, whether or not the rest of the config parses.
					GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.RemoteConfig.BookingBaseUrl, _innerText);
				}
				else if (_currentPath.Equals("/config/features/testUrls/bookingOnDemand/bookingAccountAdministrationUrl"))
				{
					GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.RemoteConfig.BookingAccountAdministrationUrl, _innerText);
				}
				else if (_currentPath.Equals("/config/features/testUrls/bookingOnDemand/booking_Profile_BaseUrl"))
				{
					GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.RemoteConfig.BookingProfileBaseUrl, _innerText);
				}
				else if (_currentPath.Equals("/config/features/testUrls/bookingOnDemand/loginBaseUrl"))
				{
					GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.RemoteConfig.LoginBaseUrl, _innerText);
				}
				else if (_currentPath.Equals("/config/features/testUrls/bookingOnDemand/loginRegisterUrl"))
				{
					GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.RemoteConfig.LoginRegisterUrl, _innerText);
				}
				else if (_currentPath.Equals("/config/features/testUrls/bookingOnDemand/loginRequestTokenBaseUrl"))
				{
					GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.RemoteConfig.LoginRequestTokenBaseUrl, _innerText);
				}
				else if (_currentPath.Equals("/config/features/testUrls/bookingOnDemand/loginSuccessfullBaseUrl"))
				{
					GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.RemoteConfig.LoginSuccessfullBaseUrl, _innerText);
				}
				else if (_currentPath.Equals("/config/features/testUrls/bookingOnDemand/loginUserInfoBaseUrl"))
				{
					GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.RemoteConfig.LoginUserInfoBaseUrl, _innerText);
				}
				else if (_currentPath.Equals("/config/features/availableBookingLineIds/lineId"))
				{
					// Appends to the whitelist that StartElement replaced when
					// availableBookingLineIds opened, so only line IDs from this response remain.
					AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_LineID_Whitelist.Add(_innerText);
				}
				else if (_currentPath.Equals("/config/versionRequirements/minAllowedVersion"))
				{
					// StartElement removed the three version settings when /config opened, so a
					// response that omits one leaves it unset rather than keeping an older value.
					ProfileManager.Instance.AddAppSetting(Keys.VersionRequirements.MinAllowedVersion, _innerText);
				}
				else if (_currentPath.Equals("/config/versionRequirements/remindToUpdateVersion"))
				{
					ProfileManager.Instance.AddAppSetting(Keys.VersionRequirements.RemindToUpdateVersion, _innerText);
				}
				else if (_currentPath.Equals("/config/versionRequirements/hintToUpdateVersion"))
				{
					ProfileManager.Instance.AddAppSetting(Keys.VersionRequirements.HintToUpdateVersion, _innerText);
				}
				else if (_currentPath.Equals("/config/customParameters/p/name"))
				{
					_currentCustomParameterName = _innerText;
				}
				else if (_currentPath.Equals("/config/customParameters/p/value"))
				{
					_currentCustomParameterValue = _innerText;
				}
				else if (_currentPath.Equals("/config/customParameters/p"))
				{
					// Committed when p closes, using whatever name and value were last read.
					_config.CustomRemoteParameters.Add(_currentCustomParameterName, _currentCustomParameterValue);
				}
				else if (_currentPath.Equals("/config/customParameters/vgn/showDtTicket"))
				{
					ProfileManager.Instance.AddAppSetting("showDtTicket", _innerText);
				}
			}
			catch (Exception ex)
			{
				EvletroLogger.e(ex);
			}
			base.EndElement(localName, name);
		}

		/// <summary>
		/// The base call runs first so that _currentPath already includes the element being opened,
		/// which is what the checks below compare against.
		/// </summary>
		protected override void StartElement(string localName, string name)
		{
			base.StartElement(localName, name);
			// Clearing here keeps a parent's or sibling's text from being reused by an element
			// that has no text of its own.
			_innerText = "";

			if (_currentPath.Equals("/config"))
			{
				ProfileManager.Instance.RemoveAppSetting(Keys.VersionRequirements.MinAllowedVersion);
				ProfileManager.Instance.RemoveAppSetting(Keys.VersionRequirements.RemindToUpdateVersion);
				ProfileManager.Instance.RemoveAppSetting(Keys.VersionRequirements.HintToUpdateVersion);
			}
			if (_currentPath.Equals("/config/efaConfig"))
			{
				// Copies the "Efa1" config from AppConfig.Instance. It must exist there, otherwise
				// the lookup throws, and since this method has no try the exception stops the
				// parse.
				_currentEfa = new AppConfig.EfaConfig(AppConfig.Instance.EfaConfigs["Efa1"]);
				_currentEfaKey = null;
			}
			else if (_currentPath.Equals("/config/mapGisConfig"))
			{
				_currentMapGISConfiguration = new EvletroGisObjectManagerConfiguration();

			}
			else if (_currentPath.Equals("/config/networkPlans/networkPlan"))
			{
				_currentNetworkPlan = new NetworkPlan();
			}
			else if (_currentPath.Equals("/config/networkPlans"))
			{
				// Opening networkPlans discards all previous plans, so only the plans in this
				// response remain.
				_config.NetworkPlans = new List<NetworkPlan>();
			}
			else if (localName.Equals("i18n"))
			{
				_currentLanguage = null;
			}
			else if (_currentPath.Equals("/config/imprintList"))
			{
				_config.Imprints = new List<Imprint>();
			}
			else if (_currentPath.Equals("/config/imprintList/imprint"))
			{
				_currentImprint = new Imprint();
			}
			else if (_currentPath.Equals("/config/features/rating"))
			{
				_config.AppRatingHelper = new Com.Evletro.Common.Util.Rating.AppRatingHelper();
			}
			else if (_currentPath.Equals("/config/features/messageOfTheDayList"))
			{
				// The dictionary is replaced only when it is null or empty. Existing entries
				// survive and are updated or added per sidebar, and none are removed.
				if (AppConfig.Instance.MessageOfTheDayUrl == null || AppConfig.Instance.MessageOfTheDayUrl.Count == 0)
					AppConfig.Instance.MessageOfTheDayUrl = new Dictionary<string, string>();
			}
			else if (_currentPath.Equals("/config/features/feedbackConfig"))
			{
				_feedbackConfig = new FeedbackConfig();
			}
			else if (_currentPath.Equals("/config/features/feedbackConfig/defaultRecipients"))
			{
				// Both collections are created only when their container element opens. Recipients
				// or categories in a feedbackConfig without that container hit a null collection,
				// and the error is logged and skipped.
				_feedbackConfig.DefaultRecipients = new List<string>();
			}
			else if (_currentPath.Equals("/config/features/feedbackConfig/categories"))
			{
				_feedbackConfig.Categories = new Dictionary<string, string>();
			}
			else if (_currentPath.Equals("/config/features/availableBookingLineIds"))
			{
				AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_LineID_Whitelist = new List<string>();
			}
			else if (_currentPath.Equals("/config/features/userengagement/tags"))
			{
				_userEngagementTagWhiteList = new List<string>();
			}
		}
		#endregion
	}
}
