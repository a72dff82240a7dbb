/*
 * Loads sharing operators and their operating areas with a GET to the XML_OPAREA_REQUEST endpoint.
 * GenerateUrl builds the query from AppConfig: language, coordinate format, vehicle filter and
 * extra parameters. HandleResponse turns each "operatingAreas" entry into an OperatingArea and
 * groups the areas by operator id into ModeSharer objects. ParseGeometryFromFeature and ParseRoute
 * convert the GeoJSON-style geometries. Results go to the optional callback and the IHttpListener,
 * after parsing on success and from HandleError on failure.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Com.Evletro.Common.Efa.Http.VehicleSharing {
  using Point = Com.Evletro.Common.Util.Basic.Point;
  public class ModeSharingRequest: HttpGetRequest {

    /// <summary>
    /// Created once and only appended to here, so every response handled by the same instance adds
    /// to the sharers already collected.
    /// </summary>
    public Collection<ModeSharer> ModeSharers { get; private set; } = new Collection<ModeSharer>();

    private VehicleType _vehicleType;

    /// <summary>
    /// Null when the two-argument constructor is used.
    /// </summary>
    private System.Action<ModeSharingRequest> _callbackAction;

    public ModeSharingRequest(IHttpListener listener,VehicleType vehicleType)
    {
      _vehicleType = vehicleType;
      this.HttpListener = listener;
    }

    public ModeSharingRequest(IHttpListener listener, VehicleType vehicleType, System.Action<ModeSharingRequest> callbackAction)
    {
      _vehicleType = vehicleType;
      _callbackAction = callbackAction;
      this.HttpListener = listener;
    }

    protected override string GenerateUrl() {
      // The active profile key selects which EfaConfigs entry supplies the language parameter.
      string activeEfa = ProfileManager.Instance.GetActiveEfaKey();
      String url = AppConfig.Instance.ModeSharingRequest_BaseUrl;
      if (!url.EndsWith("/")) url += "/";
      url += "XML_OPAREA_REQUEST?";
      url += AppConfig.Instance.EfaConfigs[activeEfa].GetLanguageParameter(true);
      url += "outputFormat=rapidJSON";
      url += "&";
      // The same Map_Name is stored with each parsed geometry, so stored coordinates carry the
      // format that was requested here.
      url += "coordOutputFormat=" + AppConfig.Instance.Map_Name;
      url += "&";
      url += "opareaSM=ALL";
      url += "&";
      url += "coverageAreaGeometry=1";
      url += "&";
      url += "operatingZoneGeometry=1";
      url += "&";

      // Any vehicle type other than CAR, BIKE and Motorcycle requests all vehicles with vehSF=ALL.
      switch (_vehicleType) {
        case VehicleType.CAR:
          url += "vehSF=car";
          break;
        case VehicleType.BIKE:
          url += "vehSF=bike";
          break;
        case VehicleType.Motorcycle:
          url += "vehSF=motorcycle";
          break;
        default:
          url += "vehSF=ALL";
          break;
      }
      url += "&";
      String addParameters = AppConfig.Instance.ModeSharingRequest_AdditionalParameters;
      // Configured extra parameters are inserted as is, without encoding.
      if(addParameters != null) {
        url += addParameters;
      }

      url += "&" + GlobalDataManager.Instance.SessionAppIdAndCounter;

      return url;
    }

    /// <summary>
    /// The callback is called only for a 404, while the listener is told about every error. Both
    /// happen before base.HandleError runs.
    /// </summary>
    protected override void HandleError() {
      if(HttpStatusCode == 404 && _callbackAction != null) {
        _callbackAction(this);
      }
      if (this.HttpListener != null)
        this.HttpListener.OnResponseReceived(this);

      base.HandleError();
    }

    protected override void HandleResponse() {
      // An empty whitelist means every operator is accepted.
      bool modeSharerWhiteListNotEmpty = AppConfig.Instance.ModeSharerWhiteList.Count != 0;
      //parse the results
      long start = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
      StreamReader reader = new StreamReader(this.InputStream);
      String response = reader.ReadToEnd();

      reader.Dispose();
      // A body without "operatingAreas" is treated as an empty array.
      JArray operatingAreasJArray = (JArray)JObject.Parse(response)["operatingAreas"] ?? new JArray();
      try {
        foreach (JToken _jToken in operatingAreasJArray) {
          bool isExisting = false;
          ModeSharer _modeSharer = new ModeSharer();

          JObject jObject = (JObject)_jToken["operator"];
          // The operator id is the grouping key: entries with the same id add their areas to one
          // ModeSharer.
          String _operatorID = (String)jObject["id"];

          //If a Whitelist exist, allow only whitelisted operators to be handled.
          if (!modeSharerWhiteListNotEmpty || AppConfig.Instance.ModeSharerWhiteList.Contains(_operatorID)) {
            //search for existing ModeSharer
            foreach (ModeSharer ms in ModeSharers) {
              if (ms.Id.Equals(_operatorID)) {
                _modeSharer = ms;
                isExisting = true;
                break;
              }
            }

            // Name, URL and store links are read only for a new sharer. A sharer found in
            // ModeSharers keeps the values read first.
            if(String.IsNullOrEmpty(_modeSharer.Id)) {
              //read Operator Attributes
              _modeSharer.Id = _operatorID;
              _modeSharer.Name = (String)jObject["name"];
              JObject jProperties = (JObject)_jToken["properties"];
              //read Operator Properties
              _modeSharer.URL = (String)jProperties["url"];
              _modeSharer.StoreUrl_Android = (String)jProperties["androidApp"];
              _modeSharer.StoreUrl_Ios = (String)jProperties["iosApp"];
              _modeSharer.StoreUrl_UWP = (String)jProperties["windows"];
            }

            OperatingArea _OperatingArea = new OperatingArea();
            // The type is upper-cased and "FREEFLOATING" is renamed, so "freeFloating" ends up as
            // "FREEFLOATER".
            _OperatingArea.Type = ((String)_jToken["type"]).ToUpper();
            if (_OperatingArea.Type.Equals("FREEFLOATING")) {
              _OperatingArea.Type = "FREEFLOATER";
            }
            _OperatingArea.Id = (String)_jToken["id"];
            // A missing "vehicleTypes" array adds nothing.
            JArray jArray = (JArray)_jToken["vehicleTypes"];
            if (jArray != null) {
              foreach (JToken _jArrayToken in jArray) {
                String _vehicleType = (String)_jArrayToken;
                _OperatingArea.vehicleTypes.Add(_vehicleType);
              }
            }
            jArray = (JArray)_jToken["sharingTypes"];
            if (jArray != null) {
              foreach (JToken _jArrayToken in jArray) {
                String _sharingType = (String)_jArrayToken;
                _OperatingArea.vehicleTypes.Add(_sharingType);
              }
            }
            JObject jNameParent = (JObject)_jToken["name"];
            if (jNameParent != null) {

              JArray names = (JArray)jNameParent["languageStrings"];
              if (names != null) {
                foreach (JToken _jName in names) {
                  // Each localized name is keyed by its ISO 639 language code.
                  _OperatingArea.names.Add((String)_jName["langIso639"], (String)_jName["string"]);
                }
              }
            }

            // Geometries are parsed only when present. An unsupported geometry type adds a null
            // entry to the list.
            JObject jCoverageAreaGeom = (JObject)_jToken["coverageArea"];
            if (jCoverageAreaGeom != null) {
              _OperatingArea.CoverageArea_Type = (String)jCoverageAreaGeom["type"];
              _OperatingArea.CoverageArea_MapName = AppConfig.Instance.Map_Name;
              EvletroGisGeometry _gisGeometry = ParseGeometryFromFeature(jCoverageAreaGeom);
              _OperatingArea.CoverageArea_Geometry.Add(_gisGeometry);
            }
            JObject jOperatingAreaGeom = (JObject)_jToken["operatingZone"];
            if (jOperatingAreaGeom != null) {
              _OperatingArea.OperatingArea_Type = (String)jOperatingAreaGeom["type"];
              _OperatingArea.OperatingArea_MapName = AppConfig.Instance.Map_Name;
              EvletroGisGeometry _gisGeometry = ParseGeometryFromFeature(jOperatingAreaGeom);
              _OperatingArea.OperatingArea_Geometry.Add(_gisGeometry);
            }

            _modeSharer.OperatingAreas.Add(_OperatingArea);

            // A sharer found earlier is already in the collection and only gains the new area.
            if (!isExisting) {
              ModeSharers.Add(_modeSharer);
            }
            EvletroLogger.e("Modesharer parsed:" + _modeSharer.Name);
          }
        }
      } catch (Exception e) {
        EvletroLogger.e(e);
        throw e;
      }

      EvletroLogger.v("VehicleSharingRequest parsing took " + ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - start) + "ms");

      // Notification happens only while IsActive is still true. Otherwise the parsed ModeSharers
      // stay on the instance without anyone being told.
      if (this.IsActive) {
        if (_callbackAction != null) {
          _callbackAction(this);
        }
        if (this.HttpListener != null) {
          this.HttpListener.OnResponseReceived(this);
        }

      }
    }

    /// <summary>
    /// Aborts any request still running on this instance, sets IsNoCache, then issues the request
    /// again.
    /// </summary>
    public void Start() {
      if (this.IsActive) {
        this.Abort();
      }

      this.IsNoCache = true;
      this.Request();
    }

    /// <summary>
    /// Returns a Polygon, LineString, MultiPolygon or GisPoint depending on the "type" value. Any
    /// other type returns null.
    /// </summary>
    private static EvletroGisGeometry ParseGeometryFromFeature(JToken coverageArea) {
      String jtype = JObjectHelper.ParseString(coverageArea, "type");
      JArray jCoordinates = coverageArea["coordinates"] as JArray;

      if (jtype.Equals("Polygon")) {
        // One slot per ring, filled in order. ParseRoute never returns null here, so every slot is
        // filled.
        var _polygons = new Point[jCoordinates.Count][];
        int points_index = 0;
        foreach (JToken jPolygonArray in jCoordinates) {
          Point[] _points = ParseRoute((JArray)jPolygonArray);
          if (_points != null) {
            _polygons[points_index++] = _points;
          }
        }
        return new Polygon(_polygons);
      } else if (jtype.Equals("LineString")) {
        return new LineString(ParseRoute(jCoordinates));
      } else if (jtype.Equals("MultiPolygon")) {
        // Three nesting levels, outer to inner: polygons, their rings, and the points of each
        // ring.
        var _polygons = new Point[jCoordinates.Count][][];
        for (int i = 0; i < jCoordinates.Count; i++) {
          JArray _jCoordinates = jCoordinates[i] as JArray;
          var _polygon = new Point[_jCoordinates.Count][];
          for (int j = 0; j < _jCoordinates.Count; j++) {
            Point[] _points = ParseRoute(_jCoordinates[j] as JArray);
            if (_points != null) {
              _polygon[j] = _points;
            }
          }
          _polygons[i] = _polygon;
        }

        return new MultiPolygon(_polygons);
      } else if (jtype.Equals("Point")) {
        // GeoJSON positions list longitude first, so [11.5, 48.1] becomes Point(48.1, 11.5).
        return new GisPoint(new Point((double)jCoordinates[1], (double)jCoordinates[0]));
      }
      return null;
    }

    /// <summary>
    /// Each element must be a [longitude, latitude] array. The result has exactly one Point per
    /// element, in the same order.
    /// </summary>
    public static Point[] ParseRoute(JArray coords) {
      Point[] points = new Point[coords.Count];
      int points_index = 0;

      foreach (JArray _pointArray in coords) {
        double _latitude = (double)_pointArray[1];
        double _longitude = (double)_pointArray[0];
        points[points_index++] = new Point(_latitude, _longitude);
      }
      return points;
    }

  }
}
