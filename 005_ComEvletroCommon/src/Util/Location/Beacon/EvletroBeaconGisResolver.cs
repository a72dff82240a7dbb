using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Evletro.Common.Util.Storage;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util.Location.Beacon
{
    /// <summary>
    /// Where a beacon hangs. Read from a JSON array in the app's files, one object per beacon:
    /// {"uuid", "major", "minor", "latitude", "longitude", "level"}. A missing or unreadable file
    /// gives no beacons.
    /// </summary>
    public class EvletroBeaconGisResolver
    {
        private readonly Dictionary<(Guid, short, short), GisData> _beacons = new Dictionary<(Guid, short, short), GisData>();

        public EvletroBeaconGisResolver(string folder, string fileName)
        {
            try
            {
                IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.GlobalInstance);
                if (file == null || !file.FileExists(folder, fileName))
                {
                    return;
                }
                using (StreamReader reader = new StreamReader(file.OpenFileForRead(folder, fileName)))
                {
                    foreach (JObject beacon in JArray.Parse(reader.ReadToEnd()))
                    {
                        GisData data = new GisData
                        {
                            Latitude = (double)beacon["latitude"],
                            Longitude = (double)beacon["longitude"],
                            Level = (int?)beacon["level"] ?? 0
                        };
                        _beacons[(Guid.Parse((string)beacon["uuid"]), (short)beacon["major"], (short)beacon["minor"])] = data;
                    }
                }
            }
            catch (Exception e)
            {
                EvletroLogger.e(e);
            }
        }

        public bool TryGet(string uuid, short major, short minor, out GisData gisData)
        {
            gisData = null;
            return Guid.TryParse(uuid, out Guid id) && _beacons.TryGetValue((id, major, minor), out gisData);
        }

        public IEnumerable<Guid> UniqueUUIDs()
        {
            return _beacons.Keys.Select(key => key.Item1).Distinct().ToList();
        }
    }

    /// <summary>
    /// Position of a beacon: WGS84 degrees and the building level.
    /// </summary>
    public class GisData
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Level { get; set; }
    }
}
