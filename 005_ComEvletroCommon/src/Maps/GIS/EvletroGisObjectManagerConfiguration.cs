/*
 * Holds the settings a GIS object manager needs: key, map name, map URL, optional purpose and a
 * fixed tile size of 512. Setting Key recomputes DataFolder as gis/<lowercased key>, and each zoom
 * level's folder and each tile's file name are built from it.
 */
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.GIS
{
    public class EvletroGisObjectManagerConfiguration
    {
        private string _key;
        /// <summary>
        /// The setter lowercases the key through UpdateDataFolder, so a null key throws.
        /// </summary>
        public string Key
        {
            get => _key;

            set
            {
                _key = value;
                UpdateDataFolder();
            }
        }

        public string MapName { get; set; }
        public string MapUrl { get; set; }
        public string Purpose { get; set; }

        public string DataFolder { get; private set; }

        public readonly int TileSize = 512;

        /// <summary>
        /// DataFolder stays null until Key is set.
        /// </summary>
        public EvletroGisObjectManagerConfiguration() { }

        public EvletroGisObjectManagerConfiguration(string key, string mapName, string mapUrl, string purpose = null)
        {
			Key = key;
            MapName = mapName;
            MapUrl = mapUrl;
            Purpose = purpose;
            UpdateDataFolder();
        }

        private void UpdateDataFolder()
        {
            DataFolder = $"gis/{Key.ToLower()}";
        }

        /// <summary>
        /// Edges are truncated to whole numbers: a rectangle of 1200, 3400, 1300, 3500 gives
        /// "1200_3400_1300_3500.bin".
        /// </summary>
        public string FileNameForRect(Rectangle rect)
        {
            return $"{((long)rect.Left)}_{((long)rect.Top)}_{((long)rect.Right)}_{((long)rect.Bottom)}.bin";
        }

        /// <summary>
        /// Zoom level 14 with key "abc" gives "gis/abc/14".
        /// </summary>
        public string FolderForZoomlevel(int zl)
        {
            return DataFolder + "/" + zl;
        }
    }
}
