/*
 * Parses an EFA coordinate-info XML response into Odv objects, appends each kept one to a list the
 * caller supplies, and notifies the listener for each. ParseResponse walks /efa/ci/pis. Before the
 * item loop it records the response's map name in a field that ParseCoords copies onto every Odv,
 * so that field must be set first. Each item is filled from its child elements, then by helpers
 * for coordinates, attributes and the nested coordInfoDetails (station, vehicle, realtime info).
 * FillOdvInformation then derives a description, an icon and possibly a new type. It can also mark
 * an Odv corrupted, and only uncorrupted ones reach the list and the listener.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;

using Evletro.Companion.Util;
using static Com.Evletro.Common.Efa.Basic.Odv;

namespace Com.Evletro.Common.Efa.Http.Coord
{
	using Point = Com.Evletro.Common.Util.Basic.Point;
	public class CoordResponseHandler : AbstractEFAResponseHandler
	{
		/// <summary>
		/// The en-US number format makes "." the decimal separator whatever the device culture is;
		/// coordinates and GIS_NIVEAU are parsed with it.
		/// </summary>
		private static readonly System.Globalization.CultureInfo _cultInfo = new System.Globalization.CultureInfo("en-Us");

		/// <summary>
		/// The caller owns this list. The handler only appends to it and never clears it, so
		/// matches from several responses accumulate in one list.
		/// </summary>
		private List<Odv> _possibleMatches;
        public override string Name => "CoordResponseHandler";
		/// <summary>
		/// Per-response map name, refreshed by each ParseResponse call and read by ParseCoords for
		/// every item of that response.
		/// </summary>
		private string _mapName = Odv.DEFAULT_MAP_TYPE;

		public CoordResponseHandler(List<Odv> possibleMatches){
			this._possibleMatches = possibleMatches;
		}

        public override void ParseResponse(Stream inputStream)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(inputStream);
            // A missing /efa, ci or pis node ends parsing quietly: nothing is added and the
            // listener is not called.
            XmlNode efa = doc.SelectSingleNode("/efa");
            if (efa == null)
            {
                return;
            }

            XmlNode coordInfo = efa.SelectSingleNode("ci");
            if (coordInfo == null)
            {
                return;
            }

            // When the request echo has no mapName, the default map type is used, so _mapName is
            // never null after this line.
            _mapName = coordInfo.SelectSingleNode("request/c/mapName")?.InnerText ?? Odv.DEFAULT_MAP_TYPE;
            XmlNode nodes = coordInfo.SelectSingleNode("pis");
            if (nodes == null)
            {
                return;
            }

            // Each child of pis becomes one candidate Odv.
            foreach (XmlNode item in nodes)
            {
                Odv odv = new Odv();
                odv.Name = item.SelectSingleNode("de")?.InnerText?.Replace("\\$XINT\\$", "(x)");
                odv.Type = item.SelectSingleNode("ty")?.InnerText?.ToLower();
                odv.Id = item.SelectSingleNode("id")?.InnerText;
                // When a gisID element is present it overrides the id read on the line above;
                // otherwise that id is kept.
                odv.Id = item.SelectSingleNode("gisID")?.InnerText ?? odv.Id;
                odv.StatelessID = item.SelectSingleNode("stateless")?.InnerText;
                odv.PlaceName = item.SelectSingleNode("locality")?.InnerText;
                odv.RoutedDistanceToOrigin = item.SelectSingleNode("ds")?.InnerText;
                // Numeric fields fall back to -1 when the element is missing or not an integer.
                odv.Omc = ParseInt(item.SelectSingleNode("omc")?.InnerText, -1);
                odv.PlaceID = ParseInt(item.SelectSingleNode("pid")?.InnerText, -1);
                odv.AdditionalName = item.SelectSingleNode("addname")?.InnerText;

                // ParseAttributes must run before the layer step and FillOdvInformation, because
                // both read the Attributes dictionary it creates.
                ParseCoords(odv, item.SelectSingleNode("c")?.InnerText);
                ParseAttributes(odv, item.SelectSingleNode("attrs"));
                ParseCoordInfoDetails(odv, item.SelectSingleNode("coordInfoDetails"));

                /* read layer information */
                string layer = item.SelectSingleNode("layer")?.InnerText;
                if (layer != null)
                {
                    // ParseAttributes creates the dictionary only when at least one attr exists,
                    // so the layer may need a fresh one here.
                    if (odv.Attributes == null)
                    {
                        odv.Attributes = new Dictionary<string, string>();
                    }
                    odv.Attributes["Layer"] = layer;
                }

                /* fill in description, icon and type */
                FillOdvInformation(odv);

                // Corrupted is set by FillOdvInformation for mode sharers that are neither known
                // nor whitelisted.
                if (!odv.Corrupted)
                {
                    _possibleMatches.Add(odv);
                    this.Listener?.OnNewObjectParsed(this, odv);
                }
            }
        }
        
		/// <summary>
		/// Does nothing when coordInfoDetails is absent, so CoordInfoDetail stays unset and later
		/// code must check it for null.
		/// </summary>
		private void ParseCoordInfoDetails(Odv odv, XmlNode xml){
			if(xml == null){
				return;
			}
			odv.CoordInfoDetail = new Odv.CoordInfoDetails();
			odv.CoordInfoDetail.Type = xml.SelectSingleNode("type")?.InnerText;
			odv.CoordInfoDetail.ProviderID = xml.SelectSingleNode("providerID")?.InnerText;
			odv.CoordInfoDetail.OperatingAreaID = xml.SelectSingleNode("operatingAreaID")?.InnerText;
            odv.CoordInfoDetail.Station = ParseStation(xml.SelectSingleNode("station"));
            odv.CoordInfoDetail.Vehicle = ParseVehicle(xml.SelectSingleNode("vehDetail"));
            odv.CoordInfoDetail.RealTimeInfo = ParseRealtimeInfo(xml.SelectSingleNode("realtimeInfo"));

			// The comparison is exact and case-sensitive, so only the upper-case value adds the
			// tag.
			if ("FREEFLOATER".Equals(odv.CoordInfoDetail.Type)){
				odv.Tags.Add("DONT_SAVE_IN_PROFILE");
			}

			// Vehicles parsed from a station carry no operator of their own, so each gets the
			// detail's provider ID. The null-conditional chain skips this when there is no station
			// or no vehicle list.
			if (odv.CoordInfoDetail.Station?.Vehicles?.Count > 0){
				string provId = odv.CoordInfoDetail.ProviderID;
				foreach (Odv.Vehicle veh in odv.CoordInfoDetail.Station.Vehicles){
					veh.OperatorId = provId;
				}
			}
		}

		/// <summary>
		/// Uses the same element-to-field mapping as ParseStationVehDetails, so a change to one
		/// should be made in both. carClass takes precedence over bikeClass; missing numbers become
		/// -1.
		/// </summary>
		private Odv.Vehicle ParseVehicle(XmlNode vehDetail){
			if(vehDetail == null){
				return null;
			}
			Odv.Vehicle vehicle = new Odv.Vehicle();
			vehicle.Id = vehDetail.SelectSingleNode("id")?.InnerText;
			vehicle.VehicleType = vehDetail.SelectSingleNode("vehType")?.InnerText;
			vehicle.VehicleFuncClass = vehDetail.SelectSingleNode("bikeFuncClass")?.InnerText;
            vehicle.VehicleClass = vehDetail.SelectSingleNode("carClass")?.InnerText ?? vehDetail.SelectSingleNode("bikeClass")?.InnerText;
			vehicle.Capacity = ParseInt(vehDetail.SelectSingleNode("capacity")?.InnerText, -1);
            vehicle.VehicleModel = vehDetail.SelectSingleNode("vehModel")?.InnerText;
			vehicle.RangeKm = vehDetail.SelectSingleNode("rangeKm")?.InnerText;
			vehicle.AndroidURI = vehDetail.SelectSingleNode("dLAndroid")?.InnerText;
			vehicle.IosURI = vehDetail.SelectSingleNode("dLIOS")?.InnerText;
			vehicle.Address = vehDetail.SelectSingleNode("addr")?.InnerText;
			vehicle.CategoryId = vehDetail.SelectSingleNode("catId")?.InnerText;
			vehicle.CategoryName = vehDetail.SelectSingleNode("catName")?.InnerText;
			vehicle.EngineType = vehDetail.SelectSingleNode("engine")?.InnerText;
			vehicle.GearshiftType = vehDetail.SelectSingleNode("gearshift")?.InnerText;
			vehicle.Plate = vehDetail.SelectSingleNode("plate")?.InnerText;
			vehicle.Position = vehDetail.SelectSingleNode("pos")?.InnerText;
			vehicle.PhoneNumber = vehDetail.SelectSingleNode("phone")?.InnerText;
			vehicle.FuelLevel = ParseInt(vehDetail.SelectSingleNode("fuelLevel")?.InnerText, -1);
			vehicle.InteriorState = vehDetail.SelectSingleNode("int")?.InnerText;
			vehicle.ExteriorState = vehDetail.SelectSingleNode("ext")?.InnerText;
			return vehicle;
		}

		private Odv.VehicleSharingStation ParseStation(XmlNode xml){
			if (xml == null){
				return null;
			}

			// Returns a station even when all its child elements are missing; the fields then stay
			// null.
			VehicleSharingStation station = new VehicleSharingStation();

			station.Address = xml.SelectSingleNode("addr")?.InnerText;
			station.City = xml.SelectSingleNode("city")?.InnerText;
			station.StationNumber = xml.SelectSingleNode("stNum")?.InnerText;
			station.StationType = xml.SelectSingleNode("stationType")?.InnerText;
			station.StationSubType = xml.SelectSingleNode("pos")?.InnerText;
            // Deep links are looked up on the station first and then on the enclosing
            // coordInfoDetails node.
            station.AndroidURI = xml.SelectSingleNode("dLAndroid")?.InnerText ?? xml.ParentNode.SelectSingleNode("dLAndroid")?.InnerText;
            station.IosURI = xml.SelectSingleNode("dLIOS")?.InnerText ?? xml.ParentNode.SelectSingleNode("dLIOS")?.InnerText;

			// All four calls write into the same three dictionaries, each under its own type key,
			// so one station can report bike, e-bike, combined and car counts side by side.
			this.ParseStationSlots(station, xml.SelectSingleNode("bikeSlots"), VehicleSharingStation.BIKE);
			this.ParseStationSlots(station, xml.SelectSingleNode("eBikeSlots"), VehicleSharingStation.EBIKE);
			this.ParseStationSlots(station, xml.SelectSingleNode("combinedSlots"), VehicleSharingStation.COMBINED);
			this.ParseStationSlots(station, xml.SelectSingleNode("carSlots"), VehicleSharingStation.CAR);

			this.ParseStationVehDetails(station, xml.SelectSingleNode("vehDetails"));
			return station;
		}

		/// <summary>
		/// Replaces any existing Vehicles list. Each child node becomes one vehicle, so an empty
		/// vehDetails element gives an empty list rather than null.
		/// </summary>
		private void ParseStationVehDetails(VehicleSharingStation station, XmlNode xml){
			if (xml == null){
				return;
			}
            station.Vehicles = new List<Odv.Vehicle>();
			foreach (XmlNode item in xml.ChildNodes){
				Odv.Vehicle veh = new Odv.Vehicle();

				veh.Id = item.SelectSingleNode("id")?.InnerText;
				veh.VehicleType = item.SelectSingleNode("vehType")?.InnerText;
				veh.VehicleFuncClass = item.SelectSingleNode("bikeFuncClass")?.InnerText;
                veh.VehicleClass = item.SelectSingleNode("carClass")?.InnerText ?? item.SelectSingleNode("bikeClass")?.InnerText;
				veh.Capacity = ParseInt(item.SelectSingleNode("capacity")?.InnerText, -1);
                veh.VehicleModel = item.SelectSingleNode("vehModel")?.InnerText;
				veh.RangeKm = item.SelectSingleNode("rangeKm")?.InnerText;
				veh.AndroidURI = item.SelectSingleNode("dLAndroid")?.InnerText;
				veh.IosURI = item.SelectSingleNode("dLIOS")?.InnerText;
				veh.Address = item.SelectSingleNode("addr")?.InnerText;
				veh.CategoryId = item.SelectSingleNode("catId")?.InnerText;
				veh.CategoryName = item.SelectSingleNode("catName")?.InnerText;
				veh.EngineType = item.SelectSingleNode("engine")?.InnerText;
				veh.GearshiftType = item.SelectSingleNode("gearshift")?.InnerText;
				veh.Plate = item.SelectSingleNode("plate")?.InnerText;
				veh.Position = item.SelectSingleNode("pos")?.InnerText;
				veh.PhoneNumber = item.SelectSingleNode("phone")?.InnerText;
				veh.FuelLevel = ParseInt(item.SelectSingleNode("fuelLevel")?.InnerText, -1);
				veh.InteriorState = item.SelectSingleNode("int")?.InnerText;
				veh.ExteriorState = item.SelectSingleNode("ext")?.InnerText;

                station.Vehicles.Add(veh);
			}
		}

		/// <summary>
		/// Every count defaults to -1 when its element is missing or not an integer, so -1 means
		/// unknown rather than zero.
		/// </summary>
		private Odv.RealTimeInfo ParseRealtimeInfo(XmlNode xml){
			if (xml == null){
				return null;
			}
			RealTimeInfo realTimeInfo = new RealTimeInfo();
			realTimeInfo.FreePlaces = ParseInt(xml.SelectSingleNode("freePlaces")?.InnerText, -1);
			realTimeInfo.OccupiedPlaces = ParseInt(xml.SelectSingleNode("occ")?.InnerText, -1);
			realTimeInfo.OccupiedTrend = ParseInt(xml.SelectSingleNode("occTrend")?.InnerText, -1);
			realTimeInfo.OccupiedLevel = ParseInt(xml.SelectSingleNode("occLOS")?.InnerText, -1);
			return realTimeInfo;
		}

		/// <summary>
		/// The dictionaries are created only when a slots node exists, so a station without any
		/// slot data keeps them null.
		/// </summary>
		private void ParseStationSlots(VehicleSharingStation station, XmlNode xml, string type){
			if (xml == null){
				return;
			}
			XmlNode slotsXml = xml.SelectSingleNode("slots");
			if (slotsXml == null){
				return;
			}

			if (station.TotalSlots == null){
				station.TotalSlots = new Dictionary<String, Int32>();
			}
			if (station.EmptySlots == null){
                station.EmptySlots = new Dictionary<String, Int32>();
			}
			if (station.FreeVehicles == null){
				station.FreeVehicles = new Dictionary<String, Int32>();
			}

			// A value that fails to parse is logged, and nothing is stored under that type key;
			// readers must cope with missing keys.
			String totalSlots = slotsXml.SelectSingleNode("totalSlots")?.InnerText;
			if (totalSlots != null){
				Int32 val;
				if (Int32.TryParse(totalSlots, out val)){
					station.TotalSlots.AddOrReplace(type, val);
				}
				else{
					EvletroLogger.e("CoordResponseHandler: Could not parse totalSlots \"" + totalSlots + "\"");
				}
			}
            String emptySlots = slotsXml.SelectSingleNode("emptySlots")?.InnerText;
			if (emptySlots != null){
				Int32 val;
				if (Int32.TryParse(emptySlots, out val)){
                    station.EmptySlots.AddOrReplace(type, val);
				}
				else{
					EvletroLogger.e("CoordResponseHandler: Could not parse emptySlots \"" + emptySlots + "\"");
				}
			}
            String freeVehicles = slotsXml.SelectSingleNode("freeVehicles")?.InnerText;
			if (freeVehicles != null){
				Int32 val;
				if (Int32.TryParse(freeVehicles, out val)){
					station.FreeVehicles.AddOrReplace(type, val);
				}
				else{
					EvletroLogger.e("CoordResponseHandler: Could not parse freeVehicles \"" + freeVehicles + "\"");
				}
			}
		}

		/// <summary>
		/// Some keys are moved to dedicated Odv properties and are not kept in the dictionary; the
		/// rest are stored by name.
		/// </summary>
		private void ParseAttributes(Odv odv, XmlNode attrs){
			if(attrs == null){
				return;
			}

			XmlNodeList nodes = attrs.SelectNodes("attr");
			if(nodes == null || nodes.Count == 0){
				return;
			}
			// A new dictionary is built on each call, replacing anything set on the Odv before.
			odv.Attributes = new Dictionary<string, string>();
			foreach(XmlNode node in nodes){
				string key = node.SelectSingleNode("n")?.InnerText;
				string value = node.SelectSingleNode("v")?.InnerText;

				// Only PUBLIC_PLATECODE and POI_HIERARCHY_KEY are matched ignoring case; the other
				// keys must match exactly.
				if (key.Equals("PUBLIC_PLATECODE", StringComparison.CurrentCultureIgnoreCase)){
					odv.PlateCode = value;
				}
				else if (key.Equals("STOP_GLOBAL_ID")){
					odv.AdditionalStopInfo.GlobalId = value;
				}
				else if (key.Equals("STOPPOINT_GLOBAL_ID")){
					odv.AdditionalStopInfo.PointGlobalId = value;
				}
				else if (key.Equals("STOP_MEANS_LIST")){
					try{
						// One bad entry ends the loop: for "1,x,3", 1 is added, "x" throws, 3 is
						// skipped and the error is logged.
						string[] sl = value.Split(',');
						foreach (string var in sl){
							odv.AddAvailableMot(Int32.Parse(var));
						}
					}
					catch (System.Exception e){
						EvletroLogger.e("CoordInfoRequest: Could not parse STOP_MEANS_LIST value", e);
					}
				}
				else if (key.Equals("GIS_NIVEAU")){
					// An unparseable value gives level 0. Convert.ToInt32 rounds halves to even,
					// so "1.5" gives 2 and "2.5" also gives 2.
					float val;
					if (!(float.TryParse(value, System.Globalization.NumberStyles.Any, _cultInfo.NumberFormat, out val))){
						val = 0;
					}
					odv.Level = Convert.ToInt32(val);
				}
				else if (key.Equals("POI_HIERARCHY_KEY", StringComparison.CurrentCultureIgnoreCase) && odv.Attributes.ContainsKey(key)){
					string hierarchy = odv.Attributes[key];
					hierarchy = hierarchy + "-.-" + value;
					odv.Attributes.AddOrReplace(key, hierarchy);
				}
				else{
					odv.Attributes.AddOrReplace(key, value);
				}
			}
		}

		private void ParseCoords(Odv odv, string text){
			odv.MapName = this._mapName;
			// When the c element is missing, the text is null, and the coordinates become -1,-1
			// while Coords is left untouched.
			string[] coordsTxt = text?.Split(' ') ?? new string[0];
			if (coordsTxt.Length == 0){
				odv.CoordX = -1;
				odv.CoordY = -1;
				return;
			}
			// The text holds space-separated "x,y" pairs; "12.5,48.1 13,49" gives two points and
			// CoordX 12.5, CoordY 48.1.
			odv.Coords = new Point[coordsTxt.Length];
			for (int i = 0; i < coordsTxt.Length; i++){
				string[] axis = coordsTxt[i].Split(',');
                // An axis that does not parse becomes 0 instead of failing the whole item.
                if (!(double.TryParse(axis[0], System.Globalization.NumberStyles.Any, _cultInfo.NumberFormat, out double x)))
                {
					x = 0;
				}
                if (!(double.TryParse(axis[1], System.Globalization.NumberStyles.Any, _cultInfo.NumberFormat, out double y)))
                {
					y = 0;
				}
				odv.Coords[i] = new Point(x, y);
			}
			// The first point stands for the object's single position.
			odv.CoordX = odv.Coords[0].X;
			odv.CoordY = odv.Coords[0].Y;
		}

		/// <summary>
		/// TryParse sets its out value to 0 on failure, so the fallback is returned explicitly:
		/// "12x" or null gives -1 by default.
		/// </summary>
		private int ParseInt(string text, int fallback = -1){
            int retVal = fallback;
			if (!(Int32.TryParse(text, out retVal))){
				return fallback;
			}
			return retVal;
		}

		/// <summary>
		/// The type-specific branches run on the type as parsed. The attribute checks after them
		/// can then replace the type, and the first match in that chain wins, so ParkingObjectType
		/// 32 beats ParkObject PR. Icon and corruption checks come last and see the final type.
		/// </summary>
		protected static void FillOdvInformation(Odv odv){
			if (odv.Type.StartsWith("poi")){
				string description = "";
				string prefix = null;
				int key = -1;
				if (odv.Attributes != null){
					// Looks for the highest numeric suffix among the POI_HIERARCHY_n keys.
					// POI_HIERARCHY_KEY yields "KEY", which does not parse and is ignored. With _0
					// and _2 present, key is 2.
					foreach (string sk in odv.Attributes.Keys){
						if (sk.StartsWith("POI_HIERARCHY_")){
							int index = sk.LastIndexOf("_");
							string numberString = sk.Substring(index + 1);
							try{
								int c = -1;
								if (!int.TryParse(numberString, out c)){
									c = -1;
								}
								if (c > key){
									key = c;
								}
							}
							catch (FormatException){ }
						}
					}
					if (key > -1){
						prefix = odv.Attributes["POI_HIERARCHY_" + key] + "\n";
					}
				}
				// When no hierarchy level was found, prefix stays null and appending it adds
				// nothing.
				description += prefix;
				if (odv.Attributes.ContainsKey("POI_ADDRESS")){
					description += odv.Attributes["POI_ADDRESS"];
				}
				if (AppConfig.Instance.CoordInfo_UsePoiHierarchyAsIconname){
					if (odv.Attributes.ContainsKey("POI_HIERARCHY_KEY")){
						// The string is split on every '-' and '.' character with empty pieces
						// dropped, and the pieces are sorted longest first. For "A-.-ABC" the
						// order is ABC then A, and the first piece with an existing icon wins.
						List<string> imgKeys = odv.Attributes["POI_HIERARCHY_KEY"].Split(new char[] { '-', '.', '-' }, StringSplitOptions.RemoveEmptyEntries).ToList();
						imgKeys.Sort(new Comparison<string>((string s1, string s2) => { 
                            return -s1.Length.CompareTo(s2.Length); 
                        }));
                        foreach (string imgKey in imgKeys){
                            string imgKeyName = "poi_hierarchy_" + imgKey.ToLower();
							if (ImageHelper.IconExists(imgKeyName)){
								odv.IconName = imgKeyName;
								break;
							}
						}
					}
				}
				else if (odv.Attributes.ContainsKey("POI_DRAW_CLASS")){
					string imgKey = odv.Attributes["POI_DRAW_CLASS"].ToLower();
					odv.IconName = "poi_" + imgKey;
				}
				odv.Description = description;
			}
			else if (odv.Type.Equals("stop")){
				if (odv.Attributes.ContainsKey("STOP_MAJOR_MEANS")){
					try{
						int means = -1;
                        // An unparseable STOP_MAJOR_MEANS becomes -1 before it goes through the
                        // configured conversion.
                        if (!(int.TryParse(odv.Attributes["STOP_MAJOR_MEANS"], out means)))
                        {
							means = -1;
						}
						odv.MajorMot = ConvertMajorMeans(means);
					}
					catch (FormatException e){
						EvletroLogger.w(e);
					}
				}
			}
			else if (odv.Type.Equals("bus_point")){
				if (odv.Attributes.ContainsKey("STOP_POINT_REFERED_NAME")){
					try{
						odv.Name = odv.Attributes["STOP_POINT_REFERED_NAME"];
					}
					catch (FormatException e){
						EvletroLogger.w(e);
					}
				}
			}
            else if (odv.Type.Equals("call_a_bike"))
            {
                // When the provider is known to the mode sharing manager, its name replaces the
                // parsed name.
                ModeSharer sharer = odv.CoordInfoDetail != null ? ModeSharingManager.Instance.GetProvider(odv.CoordInfoDetail.ProviderID) : null;
                if (sharer != null)
                {
                    odv.Name = sharer.Name;
                }
                string description = "";

                if (odv.Attributes.ContainsKey("CAB_AVAILABLE_BIKES"))
                {
                    // Two lines are built, one for available bikes and one for free slots; either
                    // may be absent, which can leave the description empty.
                    description = I18n.I18n.Get("CallABike.AvailableBikes") + " " + odv.Attributes["CAB_AVAILABLE_BIKES"] + "\n";
                }
                if (odv.Attributes.ContainsKey("CAB_FREE_SLOTS"))
                {
                    description += I18n.I18n.Get("CallABike.FreeSlots") + " " + odv.Attributes["CAB_FREE_SLOTS"];
                }
                odv.Description = description;
            }
			else if (odv.Type.Equals("joecar")){
				// The licence plate is used as the name only when no name was parsed.
				if ((odv.Name == null || odv.Name.Equals("")) && odv.CoordInfoDetail != null && odv.CoordInfoDetail.Vehicle != null && odv.CoordInfoDetail.Vehicle.Plate != null){
					odv.Name = odv.CoordInfoDetail.Vehicle.Plate;
				}
			}
			else if (odv.Type.Equals("gis_point")){
				if (odv.Attributes.ContainsKey("GIS_DRAW_CLASS")){
					odv.Name = odv.Attributes["GIS_DRAW_CLASS"];
					// For BikeRide the attributes are cleared, so none of the attribute-based type
					// checks below can match. The type becomes the detail type when one is set.
					if (odv.Attributes["GIS_DRAW_CLASS"].Equals("BikeRide")){
						odv.Type = "bike_and_ride";
						odv.Attributes.Clear();
						if (!string.IsNullOrEmpty(odv.CoordInfoDetail?.Type)){
							odv.Type = odv.CoordInfoDetail.Type;
						}
					}
				}
			}
			// These attribute checks run after every type branch, so they can override a type
			// chosen above.
			if (odv.Attributes != null && odv.Attributes.ContainsKey("ParkingObjectType") && odv.Attributes["ParkingObjectType"].Equals("32")){
				odv.Type = "charging_station";
			}
			else if (odv.Attributes != null && odv.Attributes.ContainsKey("ParkObject") && odv.Attributes["ParkObject"].Equals("PR")){
				odv.Type = "park_and_ride";
			}
			else if (odv.Attributes != null && odv.Attributes.ContainsKey("PR") && odv.Attributes["PR"].Equals("1")){
				odv.Type = "park_and_ride";
			}
			else if (odv.Attributes != null && odv.Attributes.ContainsKey("BR") && odv.Attributes["BR"].Equals("1")){
				odv.Type = "bike_and_ride";
			}
			else if (odv.Attributes != null && odv.Attributes.ContainsKey("ParkObject") && odv.Attributes["ParkObject"].Equals("P")){
				odv.Type = "parking";
			}

			if (odv.IsParkObj()){
				odv.IconName = ParkingManager.Instance.GetParkingIconName(odv);
			}

			if (odv.IsModeSharer()){
				// The icon name is built from the provider ID, so each provider needs its own icon
				// resource.
				odv.IconName = "modesharer_" + odv.CoordInfoDetail.ProviderID;
                if (!ModeSharingManager.Instance.HasProvider(odv.CoordInfoDetail.ProviderID) && !AppConfig.Instance.ModeSharerWhiteList.Contains(odv.CoordInfoDetail.ProviderID)){
					// don't show results from mode sharers which are neither known to the mode sharing manager nor in the white list specified in the appconfig
					odv.Corrupted = true;
				}
			}
		}

        /// <summary>
        /// Maps a stop's major means through the configured table. With a table {5→3}, 5 becomes 3
        /// and 7 stays 7. A null or empty table returns the input unchanged.
        /// </summary>
        protected static int ConvertMajorMeans(int means)
        {
            Dictionary<int, int> means_conversions = AppConfig.Instance.Coord_Info_StopMeans_Conversion;
            if (means_conversions == null || means_conversions.Count < 1)
            {
                return means;
            }
            if (means_conversions.ContainsKey(means))
            {
                means = means_conversions[means];
            }
            return means;
        }

	}
}
