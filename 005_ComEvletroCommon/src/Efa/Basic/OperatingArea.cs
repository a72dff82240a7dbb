/*
 * Describes one area of a sharing provider: operating and coverage geometries with their map names
 * and types, names keyed by string, and lists of vehicle, engine, sharing and return types, all
 * starting empty.
 */
using Com.Evletro.Common.Maps.GIS;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Com.Evletro.Common.Efa.Basic {
    public class OperatingArea {
        public Collection<EvletroGisGeometry> OperatingArea_Geometry { get; set; } = new Collection<EvletroGisGeometry> { };
        /// <summary>
        /// The coverage geometry and both area types have internal setters, so only code in this
        /// assembly can replace them; outside code can still add to the collection.
        /// </summary>
        public Collection<EvletroGisGeometry> CoverageArea_Geometry
        { get; internal set; } = new Collection<EvletroGisGeometry> { };

        public string Id { get; set; }

        public string Type { get; set; }

        public Dictionary<string, string> names { get; set; } = new Dictionary<string, string>();

        public Collection<string> vehicleTypes { get; set; }  = new Collection<string>();

        public Collection<string> vehicleEngineTypes { get; set; } = new Collection<string>();

        public Collection<string> sharingTypes { get; set; } = new Collection<string>();

        public Collection<string> sharingReturnTypes { get; set; } = new Collection<string>();

        public string OperatingArea_MapName { get; set; }

        public string OperatingArea_Type { get; internal set; }

        public string CoverageArea_MapName { get; set; }

        public string CoverageArea_Type { get; internal set; }
    }
}
