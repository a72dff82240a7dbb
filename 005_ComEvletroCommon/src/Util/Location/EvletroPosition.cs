/*
 * Holds one position with coordinates, floor level, accuracy, timestamp, source and error state,
 * and converts between map coordinate systems through CoordTrafo. Whether coordinates are WGS84 is
 * inferred from their range alone through IsWGS84, and that choice decides the source system for
 * transforms and distance calculations.
 */
using System.Collections.Generic;
using Mdv.CoordTrafo;
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Common.Util.Location
{
	public class EvletroPosition
	{
		public const string MapType_WGS84 = "WGS84[DD.ddddd]";

		public const string WGS84 = "WGS84";
		public const string MRCV = "MRCV";

		public string Label { get; set; }

		public double Latitude { get; set; }
		public double Longitude { get; set; }

		public int Level { get; set; }

		public double AccuracyInMeters { get; set; }
		public long TimeStamp { get; set; }

		public EvletroPostionSource PositionSource { get; set; }
		/// <summary>
		/// Set only in constructors: the default constructor creates an empty dictionary and the
		/// copy constructor reuses the original's, so a copy and its source share entries.
		/// </summary>
		public Dictionary<String, Object> PositionSourceData { get; }
		public EvletroPositionError PositionError { get; set; }

		public bool IsSnapped { get; set; }
		public bool IsInterpolated { get; set; }

		public EvletroPosition ()
		{
			this.PositionSource = EvletroPostionSource.UNKNOWN;
			this.PositionSourceData = new Dictionary<string, object>();
			this.PositionError = EvletroPositionError.OK;
			// A default instance starts with source UNKNOWN and error OK, timestamped now.
			this.TimeStamp = DateTimeHelper.Now();
		}

		public EvletroPosition(double lon, double lat)
		{
			this.Longitude = lon;
			this.Latitude = lat;
		}

		public EvletroPosition(EvletroPosition position)
		{
			this.Label = position.Label;
			this.Latitude = position.Latitude;
			this.Longitude = position.Longitude;
			this.Level = position.Level;
			this.AccuracyInMeters = position.AccuracyInMeters;
			this.TimeStamp = position.TimeStamp;
			this.PositionSource = position.PositionSource;
			this.PositionSourceData = position.PositionSourceData;
			this.PositionError = position.PositionError;
			this.IsSnapped = position.IsSnapped;
			this.IsInterpolated = position.IsInterpolated;
		}

		public Efa.Basic.Odv GetAsCoordinateType(string mapName)
		{
			double x = 0, y = 0;
			TransformCoord(mapName, ref x, ref y);
			
			return new Odv(){ Type="coord", MapName=mapName, CoordX=x, CoordY=y };
		}

		/// <summary>
		/// The source system is WGS84 when the values fit within ±180/±90, otherwise
		/// Odv.DEFAULT_MAP_TYPE. If the requested name equals that source, the values are copied
		/// unchanged; MapType_WGS84 is renamed to WGS84 only after that comparison, just before
		/// CoordTrafo is called.
		/// </summary>
		public void TransformCoord(string mapName, ref double x, ref double y)
		{
			var fromMapName = this.IsWGS84 ? WGS84 : Odv.DEFAULT_MAP_TYPE;
			if (mapName.Equals(fromMapName)) {
                x = this.Longitude; y = this.Latitude;
                return;
            }

			if (mapName.Equals(MapType_WGS84)) {
				mapName = WGS84;
			}
			double[] inputCoord = new double[]{ this.Longitude, this.Latitude };

			CoordTrafo tf = CoordTrafo.Instance;

			double[] output;
			tf.Transform(fromMapName, inputCoord, mapName, out output);

			x = output[0];
			y = output[1];
		}

		/// <summary>
		/// Transforms a copy and leaves this instance's coordinates unchanged.
		/// </summary>
		public EvletroPosition TransformCopy(string mapName)
		{
			var copy = new EvletroPosition(this);
			copy.Transform(mapName);
			return copy;
		}

		public void Transform(string mapName)
		{
			double newLon = 0, newLat = 0;
			TransformCoord(mapName, ref newLon, ref newLat);
			this.Longitude = newLon;
			this.Latitude = newLat;
		}

		/// <summary>
		/// Returns -1 for a null argument; otherwise both points are brought to WGS84 and
		/// GeoHelper's result is multiplied by 1000.
		/// </summary>
		public double GetDistanceTo(EvletroPosition other)
		{
			if (other == null) { return -1; }

			double myLon = this.Longitude, myLat = this.Latitude;
			if (!this.IsWGS84) {
				this.TransformCoord(EvletroPosition.WGS84, ref myLon, ref myLat);
			}

			double distlon = other.Longitude;
			double distlat = other.Latitude;
			if (!other.IsWGS84) {
				other.TransformCoord(EvletroPosition.WGS84, ref distlon, ref distlat);
			}

			return GeoHelper.DistanceBetween(myLon, myLat, distlon, distlat) * 1000;
		}

		public double GetDistanceTo(double x, double y)
		{
			var other = new EvletroPosition();
			other.Longitude = x;
			other.Latitude = y;

			return this.GetDistanceTo(other);
		}

		public override string ToString()
		{
			return "(Latitude=" + this.Latitude + ", Longitude=" + this.Longitude +
				", AccuracyInM=" + this.AccuracyInMeters + ", Source=" + this.PositionSource + ", Error=" + this.PositionError + ")";
		}

		/// <summary>
		/// For example, longitude 11.5 with latitude 48.1 counts as WGS84, while a projected pair
		/// such as 4468000, 5333000 does not.
		/// </summary>
		public bool IsWGS84 => (this.Longitude >= -180.0 && this.Longitude <= 180.0 && this.Latitude >= -90.0 && this.Latitude <= 90.0);
	}
}
