/*
 * Keeps one shared list of vehicle sharing providers and turns the current profile's filter
 * settings into request parameters. Initialize, Update and RefreshProviderIfNeeded start a
 * ModeSharingRequest, and the result comes back through the IHttpListener callbacks.
 * OnResponseReceived replaces the provider list with a copy sorted by name, raises
 * ModeSharerRefreshed and then writes default selections, so defaults that expand to ALL only find
 * providers once a list has arrived. The selected provider ids for each vehicle type are stored in
 * profile app settings as comma-separated strings, where "-1" means none; the two
 * TransformProviderIds overloads convert between that string and a list. AddNeededParameters reads
 * those settings and the enabled flags and adds vehicle parameters to a CoordRequest. MotSetting
 * holds one transport-mode setting together with its related modes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Coord;
using Com.Evletro.Common.Efa.Http.VehicleSharing;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// This class is a central access point. You can simply request the list of mode sharers from any other class.
    /// </summary>
    public class ModeSharingManager : IHttpListener
    {
        /// <summary>
        /// Raised by OnResponseReceived after a ModeSharingRequest response has replaced the
        /// provider list.
        /// </summary>
        public event EventHandler ModeSharerRefreshed;

        /// <summary>
        /// Raised by SetSelectedProviderIds only when the stored selection for a key actually
        /// changes.
        /// </summary>
        public event EventHandler ModeSharerSelectionChanged;

        /// <summary>
        /// ALL is compared by its name, the string "ALL", against the first entry of a configured
        /// default selection, which is then expanded to every known provider of the matching
        /// vehicle type.
        /// </summary>
        public enum DefaultValue
        {
            ALL
        }

        /// <summary>
        /// Setting keys that InitDefaultSettings fills in when the profile lacks them; it starts
        /// empty, so the first loop there does nothing until keys are added.
        /// </summary>
        public List<string> KeyList = new List<string>();

        /// <summary>
        /// True only when the ShowCarSharing app setting holds the checked value and either a real
        /// provider selection exists or the default filter flag is on. An empty selection makes
        /// First() throw, and a missing setting value makes Equals throw on null; the catch turns
        /// both into false. A stored "-1" counts as enabled only when
        /// CarSharingProvider_DefaultFilter is true.
        /// </summary>
        public virtual bool CarsEnabled
        {
            get
            {
                try
                {
                    var usedProviders = GetSelectedProviderIds("CarSharingProvider");            
                    return ProfileManager.Instance.HasAppSetting("ShowCarSharing") && ProfileManager.Instance.GetAppSetting("ShowCarSharing", null).Equals(Keys.MapFilter_CheckedValue) && (usedProviders.First() != "-1" || ProfileManager.Instance.GetBoolAppSettings("CarSharingProvider_DefaultFilter", false));
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Same rule as CarsEnabled, but driven by ShowBikeSharing, BikeSharingProvider and
        /// BikeSharingProvider_DefaultFilter; any exception yields false.
        /// </summary>
        public virtual bool BikesEnabled
        {
            get
            {
                try 
                { 
                    var usedProviders = GetSelectedProviderIds("BikeSharingProvider");
                    return ProfileManager.Instance.HasAppSetting("ShowBikeSharing") && ProfileManager.Instance.GetAppSetting("ShowBikeSharing", null).Equals(Keys.MapFilter_CheckedValue) && (usedProviders.First() != "-1" || ProfileManager.Instance.GetBoolAppSettings("BikeSharingProvider_DefaultFilter", false));
                }
                catch
                {
                    return false;
                }
                  
            }
        }
        /// <summary>
        /// Same rule as CarsEnabled, but driven by ShowEScooter, MiniVehSharingProvider and
        /// MiniVehSharingProvider_DefaultFilter; any exception yields false.
        /// </summary>
        public virtual bool MiniVehEnabled
        {
            get
            {
                try
                {
                    var usedProviders =  GetSelectedProviderIds("MiniVehSharingProvider");

                    return ProfileManager.Instance.HasAppSetting("ShowEScooter") && ProfileManager.Instance.GetAppSetting("ShowEScooter", null).Equals(Keys.MapFilter_CheckedValue) && (usedProviders.First() != "-1" || ProfileManager.Instance.GetBoolAppSettings("MiniVehSharingProvider_DefaultFilter", false));
                }
                catch
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Same rule as CarsEnabled, but driven by ShowMotorcycleSharing, MotorcycleSharingProvider
        /// and MotorcycleSharingProvider_DefaultFilter; any exception yields false.
        /// </summary>
        public virtual bool MotorcyclesEnabled
        {
            get
            {
                try
                {
                    var usedProviders = GetSelectedProviderIds("MotorcycleSharingProvider");
                    return ProfileManager.Instance.HasAppSetting("ShowMotorcycleSharing") && ProfileManager.Instance.GetAppSetting("ShowMotorcycleSharing", null).Equals(Keys.MapFilter_CheckedValue) && (usedProviders.First() != "-1" || ProfileManager.Instance.GetBoolAppSettings("MotorcycleSharingProvider_DefaultFilter", false));
                }
                catch
                {
                    return false;
                }
                
            }
        }

        /// <summary>
        /// Holds the providers from the last response, sorted by Name; every lookup and provider
        /// dictionary below reads from this collection and it stays empty until a response arrives.
        /// </summary>
        private Collection<ModeSharer> _modeSharers = new Collection<ModeSharer>();
        private bool _isProviderListEmpty => _modeSharers.Count == 0;

        /// <summary>
        /// When true, RefreshProviderIfNeeded starts a new request as long as no providers are
        /// loaded.
        /// </summary>
        public bool RefreshProviderIfListIsEmpty { get; set; }

        /// <summary>
        /// Type that CreateInstance builds; it must be assigned before the first Instance access to
        /// take effect, and it needs a public parameterless constructor for
        /// Activator.CreateInstance.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(ModeSharingManager);
        private static ModeSharingManager _instance;
        /// <summary>
        /// Latest request started by RefreshProvider or Update; each start overwrites it.
        /// </summary>
        private ModeSharingRequest _request;

        /// <summary>
        /// this function instantiates an instance of one of the several extensions of this class, if another class extends it.
        /// </summary>
        public static ModeSharingManager CreateInstance()
        {
            // The cast fails at runtime if TEMPLATE_TYPE is neither this class nor a subclass of
            // it.
            return (ModeSharingManager)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// singleton like instance. The created intsance will be a instance of a class extending this class if one exists.
        /// </summary>
        public static ModeSharingManager Instance
        {
            get
            {
                // Created lazily on first access; every later access returns the same object.
                if (_instance == null)
                {
                    _instance = CreateInstance();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Starts reloading the list of mode sharers.
        /// </summary>
        public void Initialize()
        {
            // Only starts the request; providers and default settings become available later,
            // through OnResponseReceived or OnAborted.
            RefreshProvider();
        }

        /// <summary>
        /// Filters the odvs of a coord response. The basic implementation returns them unchanged; override it for custom filtering.
        /// </summary>
        public virtual List<Odv> FilterCoordRespone(List<Odv> odvs)
        {
            // Hook for subclasses, called with the odv list of a coord response; here the same
            // list object is returned.
            return odvs;
        }

        /// <summary>
        /// only needed, if the settings are not intialized for the current profile
        /// </summary>
        public void InitDefaultSettings(bool firstInit = false)
        {
            // First pass: for each registered key that has no stored value, writes the configured
            // default. A first entry of "ALL" is replaced by every provider id of the vehicle type
            // named in the key; the type is matched by case-sensitive substring in the order Bike,
            // Car, MiniVehicle, Motorcycle. A key with no configured default is stored as an empty
            // list, which TransformProviderIds saves as "-1".
            foreach (var key in KeyList)
            {
                if (!ProfileManager.Instance.HasSetting(key))
                {
                    if (AppConfig.Instance.ModeSharer_DefaultSelected.ContainsKey(key))
                    {
                        var defaultValue = AppConfig.Instance.ModeSharer_DefaultSelected[key];
                        // An empty configured list skips the ALL check and is stored as it is,
                        // which again ends up as "-1".
                        if (defaultValue.Count > 0)
                        {
                            if (defaultValue[0].Equals(ModeSharingManager.DefaultValue.ALL.ToString()))
                            {
                                if (key.Contains("Bike"))
                                {
                                    defaultValue = GetBikeProviderDic().Keys.ToList();
                                }
                                else if (key.Contains("Car"))
                                {
                                    defaultValue = GetCarProviderDic().Keys.ToList();
                                }
                                else if (key.Contains("MiniVehicle"))
                                {
                                    defaultValue = GetMiniVehProviderDic().Keys.ToList();
                                }
                                else if (key.Contains("Motorcycle"))
                                {
                                    defaultValue = GetMotorcycleProviderDic().Keys.ToList();
                                }
                                else
                                {
                                    defaultValue = new List<string>();
                                }                                
                            }
                        }
                        SetSelectedProviderIds(key, defaultValue, firstInit);
                    }
                    else
                    {
                        SetSelectedProviderIds(key, new List<string>(), firstInit);
                    }
                }
            }

            // Second pass: covers every key that has a configured default. Keys already written by
            // the first pass now have a setting and are skipped. Here the substrings are lowercase
            // and tested one after another, so a later match overwrites an earlier one, and a key
            // matching none keeps the literal ["ALL"].
            foreach (var setting in AppConfig.Instance.ModeSharer_DefaultSelected)
            {
                if (!ProfileManager.Instance.HasSetting(setting.Key))
                {
                    var defaultValue = AppConfig.Instance.ModeSharer_DefaultSelected[setting.Key];
                    if (defaultValue.Count > 0)
                    {
                        if (defaultValue[0].Equals(ModeSharingManager.DefaultValue.ALL.ToString()))
                        {
                            if (setting.Key.Contains("bike"))
                            {
                                defaultValue = GetBikeProviderDic().Keys.ToList();
                            }

                            if (setting.Key.Contains("car"))
                            {
                                defaultValue = GetCarProviderDic().Keys.ToList();
                            }

                            if (setting.Key.Contains("miniVehicle"))
                            {
                                defaultValue = GetMiniVehProviderDic().Keys.ToList();
                            }

                            if (setting.Key.Contains("motorcycle"))
                            {
                                defaultValue = GetMotorcycleProviderDic().Keys.ToList();
                            }
                        }
                    }
                    // firstInit is passed through so that callbacks from requests do not raise the
                    // global ModesharerSettingsChanged flag.
                    SetSelectedProviderIds(setting.Key, defaultValue, firstInit);
                }
            }
        }

        /// <summary>
        /// initializes the default settings, if no new mode sharer list can be received.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            // Defaults are still written when loading fails; any ALL default then expands against
            // whatever provider list is already loaded, possibly none, which stores "-1".
            InitDefaultSettings(true);
        }

        /// <summary>
        /// Partial content updates need no handling here; all work happens in OnResponseReceived.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, Object newParsedObject)
        {
            
        }

        /// <summary>
        /// Notifies the listeners + wirtes down the providers, when a new mode sharer list is received.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            // Responses of other request types leave the provider list unchanged but still rerun
            // the default initialization below.
            if (request is ModeSharingRequest)
            {
                ModeSharingRequest _request = (ModeSharingRequest)request;
                // The local variable hides the field of the same name; only the response's
                // providers are read from it, copied into a new collection sorted by Name.
                _modeSharers = new Collection<ModeSharer>(_request.ModeSharers.OrderBy(x => x.Name).ToList());
                NotifyModeSharerRefreshed();
            }
            // Runs after the list is replaced so that ALL defaults expand to the providers just
            // received; firstInit true keeps the global change flag untouched.
            InitDefaultSettings(true);            
        }

        /// <summary>
        /// Returns null for an empty id, an empty list or an unknown id; the HasProvider check
        /// means First() below always finds a match.
        /// </summary>
        public ModeSharer GetProvider(string providerID)
        {
            if (string.IsNullOrEmpty(providerID))
                return null;
            if (_modeSharers == null || _modeSharers.Count == 0)
                return null;
            if (HasProvider(providerID))
            { 
                return _modeSharers.First(x => x.Id.Equals(providerID));
            }
            return null;
        }

        private void RefreshProvider()
        {
            _request = new ModeSharingRequest(this, VehicleType.ALL);
            _request.Start();
        }

        /// <summary>
        /// Does nothing unless RefreshProviderIfListIsEmpty is set and the last response left no
        /// providers.
        /// </summary>
        public void RefreshProviderIfNeeded()
        {
            if (RefreshProviderIfListIsEmpty && _isProviderListEmpty)
            {
                RefreshProvider();
            }
        }

        /// <summary>
        /// Returns null when the odv, its detail or its provider id is missing, when the id is the
        /// "-1" placeholder, or when the provider is unknown. If the provider has no operating area
        /// with the odv's OperatingAreaID, First() throws and the catch also returns null.
        /// </summary>
        public OperatingArea GetOpArea(Odv odv)
        {
            if (odv == null || odv.CoordInfoDetail == null)
            {
                return null;
            }
            if (odv.CoordInfoDetail.ProviderID == null || odv.CoordInfoDetail.ProviderID.Equals("-1"))
            {
                return null;
            }
            var provider = GetProvider(odv?.CoordInfoDetail?.ProviderID);
            try
            {
                if (provider != null)
                {
                    return provider.OperatingAreas.First(x => x.Id.Equals(odv?.CoordInfoDetail?.OperatingAreaID));
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        private void NotifyModeSharerRefreshed()
        {
            // A new EventArgs is passed rather than EventArgs.Empty; handlers run on the thread
            // that called OnResponseReceived.
            ModeSharerRefreshed?.Invoke(this, new EventArgs());
        }

        private void NotifyModeSharerSelectionChanged()
        {
            ModeSharerSelectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Maps id to name for each provider with at least one operating area whose vehicleTypes
        /// contain "CAR". Providers are visited in name order, and ContainsKey keeps only the first
        /// provider for a repeated Id so that Add cannot throw.
        /// </summary>
        public Dictionary<string,string> GetCarProviderDic()
        {
            var carSharingProviders = new Dictionary<string, string>();
            foreach (var modeSharer in _modeSharers)
            {
                if (!carSharingProviders.ContainsKey(modeSharer.Id))
                {
                    if (modeSharer.OperatingAreas.Where(x => x.vehicleTypes.Contains("CAR")).Count() > 0)
                    {
                        carSharingProviders.Add(modeSharer.Id, modeSharer.Name);
                    }
                }
            }

            return carSharingProviders;
        }

        /// <summary>
        /// Same as GetCarProviderDic, matching "MOTORCYCLE" in the operating areas' vehicle types.
        /// </summary>
        public Dictionary<string, string> GetMotorcycleProviderDic()
        {
            var motorcycleSharingProviders = new Dictionary<string, string>();
            foreach (var modeSharer in _modeSharers)
            {
                if (!motorcycleSharingProviders.ContainsKey(modeSharer.Id))
                {
                    if (modeSharer.OperatingAreas.Where(x => x.vehicleTypes.Contains("MOTORCYCLE")).Count() > 0)
                    {
                        motorcycleSharingProviders.Add(modeSharer.Id, modeSharer.Name);
                    }
                }
            }

            return motorcycleSharingProviders;
        }

        /// <summary>
        /// Same as GetCarProviderDic, matching "MINIVEHICLE" in the operating areas' vehicle types.
        /// </summary>
        public Dictionary<string, string> GetMiniVehProviderDic()
        {
            var miniVehSharingProviders = new Dictionary<string, string>();
            foreach (var modeSharer in _modeSharers)
            {
                if (!miniVehSharingProviders.ContainsKey(modeSharer.Id))
                {
                    if (modeSharer.OperatingAreas.Where(x => x.vehicleTypes.Contains("MINIVEHICLE")).Count() > 0)
                    {
                        miniVehSharingProviders.Add(modeSharer.Id, modeSharer.Name);
                    }
                }
            }

            return miniVehSharingProviders;
        }

        /// <summary>
        /// Same as GetCarProviderDic, matching "BIKE" in the operating areas' vehicle types.
        /// </summary>
        public Dictionary<string, string> GetBikeProviderDic()
        {
            var bikeSharingProviders = new Dictionary<string, string>();
            foreach (var modeSharer in _modeSharers)
            {
                if (!bikeSharingProviders.ContainsKey(modeSharer.Id))
                {
                    if (modeSharer.OperatingAreas.Where(x => x.vehicleTypes.Contains("BIKE")).Count() > 0)
                    {
                        bikeSharingProviders.Add(modeSharer.Id, modeSharer.Name);
                    }
                }
            }

            return bikeSharingProviders;
        }

        /// <summary>
        /// Starts a request for the given vehicle type; when it answers, OnResponseReceived
        /// replaces the whole provider list with its result.
        /// </summary>
        public void Update(VehicleType vehicleType)
        {
            _request = new ModeSharingRequest(this, vehicleType);
            _request.Start();
        }

        /// <summary>
        /// adds the mode sharing parameters from the settings of the current profile to the request.
        /// </summary>
        public virtual void AddNeededParameters(CoordRequest currentRequest, string sharingRefId = null)
        {
            // Each flag is read once, because every getter reads profile settings and parses the
            // selection again.
            var carsEnabled = CarsEnabled;
            var bikesEnabled = BikesEnabled;
            var miniVehEnabled = MiniVehEnabled;
            var motorcyclesEnabled = MotorcyclesEnabled;

            // Nothing is added unless at least one vehicle type is enabled.
            var filterEnabled = (carsEnabled | bikesEnabled | miniVehEnabled | motorcyclesEnabled);
            if (filterEnabled)
            {
                // With a sharing reference id the request asks for that one vehicle by ID;
                // otherwise it searches the request's bounding box.
                if (!string.IsNullOrEmpty(sharingRefId))
                {
                    AddSharingRefId(currentRequest, sharingRefId);                    
                }
                else
                {
                    AddBoundingBoxParameters(currentRequest);
                }
                currentRequest.AddAdditionalParamenter("vehSpec", "1");
                currentRequest.AddAdditionalParamenter("vehAtStation", "1");
                // The vehPId counter runs on across all vehicle types. For example, two car
                // providers and one bike provider give vehPId1 and vehPId2 after vehSF=car and
                // vehPId3 after vehSF=bike.
                int i = 1;
                if (carsEnabled)
                {
                    List<string> usedProviderCars = new List<string>();
                    // With the default filter flag on, every known car provider is sent and the
                    // stored selection is ignored. When the flag is off, CarsEnabled already
                    // required a first stored id other than "-1", so the list has at least one
                    // real entry.
                    if (ProfileManager.Instance.GetBoolAppSettings("CarSharingProvider_DefaultFilter", false))
                    {

                        if (GetCarProviderDic() != null)
                        {
                            usedProviderCars = GetCarProviderDic().Keys.ToList();
                        }
                    }
                    else
                    {
                        usedProviderCars = GetSelectedProviderIds("CarSharingProvider");   
                    }
                    currentRequest.AddAdditionalParamenter("vehSF", "car");
                    for (int j = 0; j < usedProviderCars.Count; j++)
                    {
                        currentRequest.AddAdditionalParamenter("vehPId" + (i).ToString(), usedProviderCars[j]);
                        i++;
                    }
                    // The stored engine choice uses the same keys as GetCarEngineTypesForPicker;
                    // "all engines" or any unknown value adds no vehEngineType parameter.
                    if (ProfileManager.Instance.HasAppSetting("MapFilter_ModeSharer_CarEngine"))
                    {
                        string engineType = (string)ProfileManager.Instance.GetAppSetting("MapFilter_ModeSharer_CarEngine", null);
                        if (!engineType.Equals("ModeSharingFilter_Car_All_Engines"))
                        {
                            if (engineType.Equals("ModeSharingFilter_Car_Combustion"))
                            {
                                currentRequest.AddAdditionalParamenter("vehEngineType", "COMBUSTION");
                            }
                            else if (engineType.Equals("ModeSharingFilter_Car_Not_Combustion"))
                            {
                                // Not combustion adds the vehEngineType parameter twice, once for
                                // HYBRID and once for ELECTRIC.
                                currentRequest.AddAdditionalParamenter("vehEngineType", "HYBRID");
                                currentRequest.AddAdditionalParamenter("vehEngineType", "ELECTRIC");
                            }
                        }
                    }

                    // The stored location choice uses the keys from GetCarLocationTypesForPicker;
                    // "all location types" adds no vehLocationType parameter.
                    if (ProfileManager.Instance.HasAppSetting("MapFilter_ModeSharer_CarLocationType"))
                    {
                        string locationType = (string)ProfileManager.Instance.GetAppSetting("MapFilter_ModeSharer_CarLocationType", null);
                        if (!locationType.Equals("ModeSharingFilter_Car_All_LocationTypes"))
                        {
                            if (locationType.Equals("ModeSharingFilter_Car_Freefloater"))
                            {
                                currentRequest.AddAdditionalParamenter("vehLocationType", "FREEFLOATER");
                            }
                            else if (locationType.Equals("ModeSharingFilter_Car_Stations"))
                            {
                                currentRequest.AddAdditionalParamenter("vehLocationType", "STATION");
                            }
                        }
                    }
                }

                if (bikesEnabled)
                {
                    List<string> usedProviderCars = new List<string>();
                    if (ProfileManager.Instance.GetBoolAppSettings("BikeSharingProvider_DefaultFilter", false))
                    {
                        if (GetBikeProviderDic() != null)
                        {
                            usedProviderCars = GetBikeProviderDic().Keys.ToList();
                        }
                    }
                    else
                    {
                        // Unlike the other types, a bike selection whose first entry is the
                        // literal "ALL" is expanded to every known bike provider. Index 0 exists
                        // here because BikesEnabled could only be true with a non-empty selection
                        // when the default filter is off.
                        usedProviderCars = GetSelectedProviderIds("BikeSharingProvider");
                        if (usedProviderCars[0].Equals("ALL"))
                        {
                            usedProviderCars = GetBikeProviderDic().Keys.ToList();
                        }
                    }

                    currentRequest.AddAdditionalParamenter("vehSF", "bike");
                    for (int j = 0; j < usedProviderCars.Count; j++)
                    {
                        currentRequest.AddAdditionalParamenter("vehPId" + (i).ToString(), usedProviderCars[j]);
                        i++;
                    }
                }

                if (miniVehEnabled)
                {
                    // Same provider choice as for cars, using the mini vehicle dictionary and
                    // selection, followed by vehSF=minivehicle; it has no engine or location
                    // filters.
                    List<string> usedProviderCars = new List<string>();
                    if (ProfileManager.Instance.GetBoolAppSettings("MiniVehSharingProvider_DefaultFilter", false))
                    {
                        if (GetMiniVehProviderDic() != null)
                        {
                            usedProviderCars = GetMiniVehProviderDic().Keys.ToList();
                        }
                    }
                    else
                    {
                        usedProviderCars = GetSelectedProviderIds("MiniVehSharingProvider");
                    }
                    currentRequest.AddAdditionalParamenter("vehSF", "minivehicle");
                    for (int j = 0; j < usedProviderCars.Count; j++)
                    {
                        currentRequest.AddAdditionalParamenter("vehPId" + (i).ToString(), usedProviderCars[j]);
                        i++;
                    }
                }

                if (motorcyclesEnabled)
                {
                    // Same provider choice as for cars, using the motorcycle dictionary and
                    // selection, followed by vehSF=motorcycle.
                    List<string> usedProviderCars = new List<string>();
                    if (ProfileManager.Instance.GetBoolAppSettings("MotorcycleSharingProvider_DefaultFilter", false))
                    {
                        if (GetMotorcycleProviderDic() != null)
                        {
                            usedProviderCars = GetMotorcycleProviderDic().Keys.ToList();
                        }
                    }
                    else
                    {
                        usedProviderCars = GetSelectedProviderIds("MotorcycleSharingProvider");
                    }
                    currentRequest.AddAdditionalParamenter("vehSF", "motorcycle");
                    for (int j = 0; j < usedProviderCars.Count; j++)
                    {
                        currentRequest.AddAdditionalParamenter("vehPId" + (i).ToString(), usedProviderCars[j]);
                        i++;
                    }
                }
            }
        }

        public void SetSettingToDefault(string key)
        {
            // After the key is removed, InitDefaultSettings writes its configured default again,
            // since it only writes keys that have no setting. firstInit stays false, so a changed
            // value raises the global flag.
            ProfileManager.Instance.RemoveSetting(key);
            InitDefaultSettings();
        }

        public List<string> GetSelectedProviderIds(string Key)
        {
            // A missing setting reads as "" and yields an empty list, while a stored "-1" yields
            // ["-1"].
            string value = (string)ProfileManager.Instance.GetAppSetting(Key, "");
            return TransformProviderIds(value);
        }

        /// <summary>
        /// Compares old and new ids in order, so the same ids in a different order count as a
        /// change. An empty new list after a stored "-1" also counts as a change, because the old
        /// list is ["-1"]. Only on a change is the setting written and ModeSharerSelectionChanged
        /// raised.
        /// </summary>
        public void SetSelectedProviderIds(string key, List<string> selectedEntries, bool firstInit = false)
        {
            bool hasChanged = false;
            var oldIds = GetSelectedProviderIds(key);
            if (oldIds.Count != selectedEntries.Count)
            {
                hasChanged = true;
            }
            else
            {
                for (int i = 0; i < oldIds.Count; i++)
                {
                    if (!oldIds[i].Equals(selectedEntries[i]))
                    {
                        hasChanged = true;
                    }
                }
            }

            if (hasChanged)
            {
                // The global ModesharerSettingsChanged flag is set only for changes outside the
                // first initialization.
                if (!firstInit)
                {
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("ModesharerSettingsChanged", true);
                }
                string value = TransformProviderIds(selectedEntries);
                ProfileManager.Instance.AddAppSetting(key, value);
                NotifyModeSharerSelectionChanged();
            }
        }

        /// <summary>
        /// Splits on commas and drops empty parts; for example "12,,7" gives ["12","7"] and ""
        /// gives an empty list. A null value throws inside the try and comes back as an empty list.
        /// </summary>
        public List<string> TransformProviderIds(string value)
        {
            List<string> ids = new List<string>();
            try
            {
                foreach (var id in value.ToString().Split(','))
                {
                    if (!String.IsNullOrEmpty(id))
                    {
                        ids.Add(id);
                    }
                }
            }
            catch (Exception)
            {
            }
            return ids;
        }

        /// <summary>
        /// Collects the ids stored under the ModeSharer_Provider_* keys for each requested type,
        /// skipping types whose selection is empty or starts with "-1". When the car ids are used,
        /// the returned list is the car list itself, with the other types appended to it.
        /// </summary>
        public List<string> GetEfaTripAdditionalParameters(bool useBikeSharing = true, bool useCarSharing = true, bool useMiniVehicleSharing = true, bool useMotorcycleSharing = true)
        {
            List<string> lists = new List<string>();
            List<string> selectedProviderIdsCarSharing = GetSelectedProviderIds("ModeSharer_Provider_CarSharing");
            List<string> selectedProviderIdsBikeSharing = GetSelectedProviderIds("ModeSharer_Provider_BikeSharing");
            List<string> selectedProviderIdsMiniVehicleSharing = GetSelectedProviderIds("ModeSharer_Provider_MiniVehicleSharing");
            List<string> selectedProviderIdsMotorcycleSharing = GetSelectedProviderIds("ModeSharer_Provider_MotorcycleSharing");
            // lists is a new empty list here, so Clear has no effect; it is replaced outright when
            // car ids are used.
            lists.Clear();
            if ((selectedProviderIdsCarSharing.Count > 0 && !selectedProviderIdsCarSharing[0].Equals("-1")) && useCarSharing)
            {
                lists = selectedProviderIdsCarSharing;
            }

            if ((selectedProviderIdsBikeSharing.Count > 0 && !selectedProviderIdsBikeSharing[0].Equals("-1")) && useBikeSharing)
            {
                lists.AddRange(selectedProviderIdsBikeSharing);
            }

            if ((selectedProviderIdsMiniVehicleSharing.Count > 0 && !selectedProviderIdsMiniVehicleSharing[0].Equals("-1")) && useMiniVehicleSharing)
            {
                lists.AddRange(selectedProviderIdsMiniVehicleSharing);
            }

            if ((selectedProviderIdsMotorcycleSharing.Count > 0 && !selectedProviderIdsMotorcycleSharing[0].Equals("-1")) && useMotorcycleSharing)
            {
                lists.AddRange(selectedProviderIdsMotorcycleSharing);
            }            

            return lists;
        }

        /// <summary>
        /// Joins distinct ids with commas, for example ["12","7"] gives "12,7"; a comma is left out
        /// after any entry equal to the last one. An empty list, or one with only empty strings, is
        /// stored as "-1", the marker that the enabled checks treat as no selection.
        /// </summary>
        public string TransformProviderIds(List<string> value)
        {
            var providerIdConverted = "";
            foreach (var providerId in value)
            {
                providerIdConverted += providerId;
                if (!value.Last().Equals(providerId))
                {
                    providerIdConverted += ",";
                }
            }
            if (String.IsNullOrEmpty(providerIdConverted))
            {
                providerIdConverted = "-1";
            }
            return providerIdConverted;
        }

        /// <summary>
        /// Each corner is written as x:y:map with the invariant culture, so decimals always use a
        /// dot, for example Left 8.5 and Top 49.1 give "8.5:49.1:" followed by MapName. vehBBLU
        /// takes the left-top corner and vehBBRL the right-bottom corner.
        /// </summary>
        protected void AddBoundingBoxParameters(CoordRequest currentRequest)
        {
            currentRequest.AddAdditionalParamenter("vehSM", "BB");
            currentRequest.AddAdditionalParamenter("vehBB", "BB");
            currentRequest.AddAdditionalParamenter("vehBBLU", currentRequest.BoundingBox.Left.ToString(CultureInfo.InvariantCulture) + ":" + currentRequest.BoundingBox.Top.ToString(CultureInfo.InvariantCulture) + ":" + currentRequest.MapName);
            currentRequest.AddAdditionalParamenter("vehBBRL", currentRequest.BoundingBox.Right.ToString(CultureInfo.InvariantCulture) + ":" + currentRequest.BoundingBox.Bottom.ToString(CultureInfo.InvariantCulture) + ":" + currentRequest.MapName);
        }

        /// <summary>
        /// Switches the search to ID mode and asks for details and availability for the given
        /// reference. AddNeededParameters adds vehSpec and vehAtStation again right after this
        /// call.
        /// </summary>
        protected void AddSharingRefId(CoordRequest currentRequest, string sharingRefId)
        {
            currentRequest.AddAdditionalParamenter("vehSM", "ID");
            currentRequest.AddAdditionalParamenter("vehDetail", "1");
            currentRequest.AddAdditionalParamenter("vehSpec", "1");
            currentRequest.AddAdditionalParamenter("vehAtStation", "1");
            currentRequest.AddAdditionalParamenter("vehAvail", "1");
            currentRequest.AddAdditionalParamenter("SharingRefId", sharingRefId);
        }

        /// <summary>
        /// Treats both lists as sets: order and repeats are ignored, so ["1","2"] equals "2,1,1".
        /// An empty list does not equal "-1", because that string parses to ["-1"].
        /// </summary>
        internal bool AreProviderIdListsEqual(List<string> list1, string list2string)
        {

            var list2 = TransformProviderIds(list2string);

            if (list1.Count == 0 && list2.Count != 0)
            {
                return false;
            }

            if (list1.Count != 0 && list2.Count == 0)
            {
                return false;
            }

            foreach (var id in list1)
            {
                if (!list2.Contains(id))
                {
                    return false;
                }
            }

            foreach (var id2 in list2)
            {
                if (!list1.Contains(id2))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Linear scan over the loaded providers using an exact, case-sensitive Id comparison; an
        /// empty id or an empty list returns false.
        /// </summary>
        public bool HasProvider(string providerID)
        {
            if (string.IsNullOrEmpty(providerID))
            {
                return false;
            }
            foreach (var modeSharer in _modeSharers)
            {
                if (modeSharer.Id.Equals(providerID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keys and values are the same setting strings; AddNeededParameters compares the stored
        /// engine choice against them, so renaming one breaks that mapping.
        /// </summary>
        public Dictionary<string, string> GetCarEngineTypesForPicker()
        {
            return new Dictionary<string, string>
            {
                {"ModeSharingFilter_Car_All_Engines", "ModeSharingFilter_Car_All_Engines"},
                {"ModeSharingFilter_Car_Combustion", "ModeSharingFilter_Car_Combustion"},
                {"ModeSharingFilter_Car_Not_Combustion", "ModeSharingFilter_Car_Not_Combustion"}
            };
        }

        /// <summary>
        /// The same setting strings that AddNeededParameters compares against the stored car
        /// location choice.
        /// </summary>
        public Dictionary<string, string> GetCarLocationTypesForPicker()
        {
            return new Dictionary<string, string>
            {
                { "ModeSharingFilter_Car_All_LocationTypes", "ModeSharingFilter_Car_All_LocationTypes" },
                { "ModeSharingFilter_Car_Freefloater", "ModeSharingFilter_Car_Freefloater" },
                { "ModeSharingFilter_Car_Stations", "ModeSharingFilter_Car_Stations" }
            };
        }

        /// <summary>
        /// Bike location choices built like the car ones; AddNeededParameters adds no bike location
        /// parameter.
        /// </summary>
        public Dictionary<string, string> GetBikeLocationTypesForPicker()
        {
            return new Dictionary<string, string>
            {
                { "ModeSharingFilter_Bike_All_LocationTypes", "ModeSharingFilter_Bike_All_LocationTypes" },
                { "ModeSharingFilter_Bike_Freefloater", "ModeSharingFilter_Bike_Freefloater" },
                { "ModeSharingFilter_Bike_Stations", "ModeSharingFilter_Bike_Stations" }
            };
        }

    }

    /// <summary>
    /// Describes one transport mode setting: its mode type, related modes, default on/off value and
    /// optional sub-settings.
    /// </summary>
    public class MotSetting
    {
        public string MotType { get; set; }
        public bool ShowMotIcon { get; set; }
        private List<string> RelatedMots { get; set; }

        public List<Efa.Views.Settings.ISettingsType> SubSettings { get; set; }

        public bool ShowDefaultValueInfo { get; set; } = false;
        /// <summary>
        /// Builds a new list on each read: MotType first, then the related modes in their stored
        /// order.
        /// </summary>
        public List<string> CombinedMots
        {
            get
            {
                var mots = new List<string>();
                mots.Add(MotType);
                if (RelatedMots != null && RelatedMots.Count > 0)
                {
                    mots.AddRange(RelatedMots);
                }

                return mots;
            }
        }
        public bool DefaultValue { get; set; }

        /// <summary>
        /// Sets SubSettings after the other constructor has run; showDefaultValueInfo keeps its
        /// default of false on this path.
        /// </summary>
        public MotSetting(string motType, List<Com.Evletro.Common.Efa.Views.Settings.ISettingsType> subSettings, List<string> combinedMots = null, bool defaultValue = true)
            :this(motType, combinedMots, defaultValue)
        {
            SubSettings = subSettings;
        }

        public MotSetting(string motType, List<string> combinedMots = null, bool defaultValue = true, bool showDefaultValueInfo = false)
        {
            MotType = motType;
            // The list passed in is kept as it is, not copied, so later changes to it appear in
            // CombinedMots.
            RelatedMots = combinedMots;
            DefaultValue = defaultValue;
            ShowDefaultValueInfo = showDefaultValueInfo;
        }
    }
}
