using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util.Location.Beacon
{
	/// <summary>
	/// Turns sightings of known beacons into one map position using beacon data loaded from the GIS
	/// file.
	/// </summary>
	public class BeaconResolver
	{
		protected EvletroBeaconGisResolver _beaconIDResolver;

		public BeaconResolver()
		{
			_beaconIDResolver = new EvletroBeaconGisResolver("gis", "beacons.json");
		}

		public IEnumerable<Guid> GetAllUniqueUUIDs()
		{
			return _beaconIDResolver.UniqueUUIDs();
		}

		/// <summary>
		/// Returns null when the dictionary is empty. The long values are carried only into the
		/// filtered set and do not affect the result.
		/// </summary>
		public EvletroPosition DeterminePosition(Dictionary<Odv, long> allLocations)
		{
			if (allLocations.Count > 0) {

				// merge all locations and exclude imprecise ones
				List<Odv> locationList = new List<Odv>();
				foreach (var item in allLocations.Keys) {
					locationList.Add(item);
				}
				// Smaller Accuracy values mean closer beacons, so after sorting the three most
				// precise come first.
				locationList.Sort(delegate (Odv one, Odv two) {
					return one.Accuracy.CompareTo(two.Accuracy);
				});
				Dictionary<Odv, long> filteredLocations = new Dictionary<Odv, long>();
				for (int i = 0; i < Math.Min(locationList.Count, 3); i++) {
					Odv odv = locationList[i];
					filteredLocations.Add(odv, allLocations[odv]);
				}

				// calculate weighted position by means of "mean value"
				Odv loc = new Odv();
				loc.RealTime = DateTimeHelper.Now();
				double levelOffset = 0.0;
				foreach (var item in filteredLocations.Keys) {
					levelOffset += item.Level;
				}
				levelOffset = levelOffset / filteredLocations.Count;
				loc.Level = (int)Math.Round(levelOffset);

				// calculate total accuracy and weighting factor from given nearby locations
				double maxAccur = 0.0;
				foreach (var item in filteredLocations.Keys) {
					maxAccur = Math.Max(maxAccur, item.Accuracy);
				}

				// calculate weighted average
				double lonSum = 0.0;
				double latSum = 0.0;
				double weightsums = 0.0;
				var beaconIDflatList = new List<string>();
				foreach (Odv nLoc in filteredLocations.Keys) {
					// Weights are inversely proportional to accuracy; for accuracies 2, 4 and 8 m
					// the weights are 4, 2 and 1. A value of 0 or less gets weight 1.
					double weight = nLoc.Accuracy <= 0 ? 1 : (maxAccur / nLoc.Accuracy);
					weightsums += weight;
					lonSum += nLoc.CoordX * weight;
					latSum += nLoc.CoordY * weight;
					beaconIDflatList.Add(nLoc.Id+";"+nLoc.Level.ToString());
				}

				if (weightsums > 0) {
					loc.CoordX = lonSum / weightsums;
					loc.CoordY = latSum / weightsums;
					// estimate new accuracy
					double estAccuracy = 0.0;
					foreach(var l in filteredLocations.Keys) {
						estAccuracy = Math.Max(estAccuracy, l.DistanceTo(loc));
					}
					// The estimated accuracy is at least the worst beacon accuracy and at least
					// the largest distance from a beacon to the averaged point.
					estAccuracy = Math.Max(estAccuracy, maxAccur);
					var resultPos = new EvletroPosition();
					resultPos.PositionSource = EvletroPostionSource.BEACON;
					resultPos.Level = loc.Level;
					resultPos.Latitude = loc.CoordY;
					resultPos.Longitude = loc.CoordX;
					resultPos.AccuracyInMeters = estAccuracy;
					resultPos.PositionSourceData["BeaconIDs"] = beaconIDflatList;
					return resultPos;
				}
			}
			return null;
		}

		/// <summary>
		/// Fills a given ODV object from the given beacon data
		/// </summary>
		/// <returns>whether the parameters are valid or not</returns>
		public virtual bool FillOdvFromRawBeaconData(Odv loc, EvletroBluetoothDevice beacon, byte[] scanRecord)
		{
			// Default implementation does nothing
			return true;
		}

		/// <summary>
		/// Fills a given ODV object with data from GIS depending on the given beacon
		/// </summary>
		/// <param name="loc">destination object</param>
		/// <param name="beacon">raw data from which proper GIS data is determined and in turn added to ODV</param>
		/// <returns>whether the data found in the file was complete and valid</returns>
		public virtual bool FillOdvWithGISData(Odv loc, EvletroBluetoothDevice beacon)
		{
			// Default implementation does nothing
			return true;
		}
	}
}
