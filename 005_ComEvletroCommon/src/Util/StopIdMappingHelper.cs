using System.Collections.Generic;
using System.IO;
using System.Reflection;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Profile;

namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// This class parses a file which contains the mappings which get used in the far future and
    /// automatically sets the connections to the connections which will be used, before actually making a stopfinder request
    /// </summary>
    public class StopIdMappingHelper
    {
        private static StopIdMappingHelper _instance;
        public static StopIdMappingHelper Instance {
            get {
                if (_instance == null) {
                    _instance = new StopIdMappingHelper();
                }
                return _instance;
            }
        }


        //Key: DHID, map to id in offical data and the subnetID
        // OLD id;placeName;
        // NEW id;subnet_ID;placeName;DHID
        public Dictionary<string, string> StopIDConversion { get; } = new Dictionary<string, string>();

        private StopIdMappingHelper() {
        }

        public void Init(Assembly assembly, string filename, EfaConfig e) {

            // Each resource line must have exactly four ';' fields, or it is skipped. Trimmed
            // fields are stored as key DHID, value "officialId;subnet". Dictionary.Add throws on a
            // repeated DHID.
            StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(filename));

            string line;
            while((line = reader.ReadLine()) != null) {
                //maped ids file in format: subnet_ID;DHID;officalId;place_name
                string[] s = line.Split(';');


                if (s.Length == 4) {
                    // subnet_id filter is optional:
                    // in case of unset (null) filter set, pass through all conversions whithout subnet filtering
                    if (e.DepartureRequest_StopIDConversion_NetFilter == null || e.DepartureRequest_StopIDConversion_NetFilter.Equals(s[0].Trim())) {
                        StopIDConversion.Add(s[1].Trim(), s[2].Trim() + ";" + s[0].Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Returns the id unchanged when no mappings were loaded. Otherwise it maps the id and adds
        /// the subnet number when one is configured.
        /// </summary>
        public string GetConvertedStopID(string id) {

            if (StopIDConversion == null || StopIDConversion.Count == 0) {
                return id;
            }

            var efaKey = ProfileManager.Instance.GetActiveEfaKey();
            var defaultSubnet = AppConfig.Instance.EfaConfigs[efaKey].DepartureRequest_DefaultSubnet;
            if (StopIDConversion != null) { 

                // This code simulates older versions to prepend the given stop_id with the efa specific service number
                // old ids contain the service number at the start, majority new dhids dont
                // dhid always contain the prepened servicenumber and a series of zeros. 
                // At the moment i didnt find a other way to define the service number once
                // From Android case: var id = idString.substring(2, 8);
                if (id.Length > 5 && defaultSubnet != 0 && !id.StartsWith("800")) {
                    // Skipped for ids of length five or less, for ids starting with "800", or when
                    // defaultSubnet is 0. The modulo result replaces the id only if it is below
                    // 100000.
                    var absulute_id = int.Parse(id) % defaultSubnet; // Removes the servicenumber in the stopID
                    if (absulute_id < 100000) {
                        // only copy the trimmed stop_id if its smaller then 

                        id = absulute_id.ToString();
                    }
                }

                string subnet = null;
                if (StopIDConversion != null && StopIDConversion.ContainsKey(id)) {
                    string[] s = StopIDConversion[id].Split(';');
                    if (s.Length == 2) {
                        id = s[0];
                        subnet = s[1];
                    }
                }

                // -1 means no subnet. A mapped subnet is used only if the config lists it with a
                // positive value, and the default subnet is the fallback.
                int sn = -1;
                if (subnet != null) {
                    int sub = -1;
                    if (AppConfig.Instance.EfaConfigs[efaKey].DepartureRequest_Subnets.ContainsKey(subnet)) {
                        sub = AppConfig.Instance.EfaConfigs[efaKey].DepartureRequest_Subnets[subnet];
                    }

                    if (sub > 0) {
                        sn = sub;
                    }
                }

                // DepartureRequest_DefaultSubnet should make second attempt to succeed
                // after subnet from map is not defined or stop id is not found.
                // As it overrides with value from tenant config the subnet from the map,
                // and so is the same for all stops, should be only used if no any subnet is OK,
                // e.g. for single tenant setups.
                if (sn == -1 && defaultSubnet > 0)
                    sn = defaultSubnet;

                if (sn > 0) {
                    // Combine stop id with subnet if stop is valid and its lenth is less-then 7 chars.
                    // The length check make sure, stop without subnet does not get ceombined with subnet.
                    if (id.Length > 0 && id.Length < 7) {
                        // Numeric addition, not string joining. For example, id "4711" with subnet
                        // 5000000 gives "5004711". The id must parse as an int.
                        id = (int.Parse(id) + sn).ToString();
                    }
                }
            }
            return id;
        }
    }
}
