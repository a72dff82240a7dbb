/*
 * Converts stop and date/time data into tile-argument text and back. The Get...TileArguments
 * methods write key§value pairs joined by '$', with keys prefixed origin, dest or via<n>.
 * ParseTile picks the tile type from the tile ID and finds the "calculate=" segment of the
 * argument string. It then turns '$' into '&' and '§' into '=', and BuildDictionaryFromString
 * splits the result into a key map. The Parse...Odv and ParseViaPoints methods read that map back
 * into Odv and ViaPoint objects, and FireSecondaryTileCallEvent hands a parsed tile to subscribers
 * of a static event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Common.Util
{
	public class EvletroSecondaryTileHelper
	{
		/// <summary>
		/// Static, so subscribers receive tiles fired by any helper instance.
		/// </summary>
		public static event EventHandler<EvletroSecondaryTile> OnSecondaryTileCalled;

		/// <summary>
		/// Splits "a=1&amp;b=2" into {a:1, b:2}. A piece without '=' is skipped, and in "a=1=2"
		/// only "1" is kept as the value. Null or empty input gives an empty map.
		/// </summary>
		private Dictionary<String, String> BuildDictionaryFromString(String s)
		{
			Dictionary<String, String> map = new Dictionary<String, String>();
			if (s != null)
			{
				String toParse = s;
				if (toParse != null && toParse.Length > 0)
				{
					String[] ns = toParse.Split('&');
					foreach(String dat in ns)
					{
						String[] dat2 = dat.Split('=');
						if (dat2.Length > 1)
						{
							map.AddOrReplace(dat2[0], dat2[1]);
						}
					}
				}
			}
			return map;
		}

		/// <summary>
		/// Returns an empty string for a null setting; otherwise depTime is always written, as
		/// "True" or "False" from IsDepart.
		/// </summary>
		public String GetDateTimeTileArguments(DateTimeSetting dateTimeSetting)
		{
			StringBuilder tileArguments = new StringBuilder("");
			if (dateTimeSetting != null)
			{
				if (dateTimeSetting.Date != null)
				{
					if (dateTimeSetting.Time != null)
					{
						// Date and time are written only together; the pieces are separated by
						// '$', e.g. "date§20240105$time§0930$depTime§True".
						tileArguments.Append("date§" + dateTimeSetting.Date.Value.ToString("yyyyMMdd"));
						tileArguments.Append("$time§" + dateTimeSetting.Time.Value.ToString("HHmm"));
					}
				}
				// Without both date and time, depTime opens the string with no leading '$', e.g.
				// "depTime§False".
				tileArguments.Append((tileArguments.Length > 0 ? "$" : "") + "depTime§" + dateTimeSetting.IsDepart.ToString());
			}
			return tileArguments.ToString();
		}

		/// <summary>
		/// Returns "" for a null stop. Name, coordinates, place ID, Omc, type and Id are always
		/// written; place text, stateless ID and platform are written only when not null. The key
		/// names match what ParseOriginOdv reads.
		/// </summary>
		public String GetOriginTileArguments(Odv origin)
		{
			StringBuilder tileArguments = new StringBuilder("");
			if (origin != null)
			{
				tileArguments.Append("originnametext§" + origin.Name);
				if (origin.PlaceName != null)
				{
					tileArguments.Append("$originplacetext§" + origin.PlaceName);
				}
				tileArguments.Append("$origincoordx§" + origin.CoordX.ToString());
				tileArguments.Append("$origincoordy§" + origin.CoordY.ToString());
				tileArguments.Append("$originplaceid§" + origin.PlaceID.ToString());
				tileArguments.Append("$originomc§" + origin.Omc.ToString());
				if (origin.StatelessID != null)
				{
					tileArguments.Append("$originstatelessid§" + origin.StatelessID);
				}
				tileArguments.Append("$type_origin§" + origin.Type);
				if (origin.PlatformString != null)
				{
					tileArguments.Append("$originplatform§" + origin.PlatformString);
				}
				tileArguments.Append("$originid§" + origin.Id);
			}
			return tileArguments.ToString();
		}

		/// <summary>
		/// Same layout as GetOriginTileArguments, with dest-prefixed keys and the type under
		/// type_dest, matching what ParseDestinationOdv reads.
		/// </summary>
		public String GetDestinationTileArguments(Odv destination)
		{
			StringBuilder tileArguments = new StringBuilder("");
			if (destination != null)
			{
				tileArguments.Append("destnametext§" + destination.Name);
				if (destination.PlaceName != null)
				{
					tileArguments.Append("$destplacetext§" + destination.PlaceName);
				}
				tileArguments.Append("$destcoordx§" + destination.CoordX.ToString());
				tileArguments.Append("$destcoordy§" + destination.CoordY.ToString());
				tileArguments.Append("$destplaceid§" + destination.PlaceID.ToString());
				tileArguments.Append("$destomc§" + destination.Omc.ToString());
				if (destination.StatelessID != null)
				{
					tileArguments.Append("$deststatelessid§" + destination.StatelessID);
				}
				tileArguments.Append("$type_dest§" + destination.Type);
				if (destination.PlatformString != null)
				{
					tileArguments.Append("$destplatform§" + destination.PlatformString);
				}
				tileArguments.Append("$destid§" + destination.Id);
			}
			return tileArguments.ToString();
		}
		
		
		/// <summary>
		/// Returns null, not an empty string, when there are no vias.
		/// </summary>
		public String GetViaPointsTileArguments(List<ViaPoint> vias)
		{
			if (vias == null || vias.Count == 0)
			{
				return null;
			}
			StringBuilder viaBuilder = new StringBuilder("");
			// Numbering starts at 1 because ParseViaPoints looks for via1nametext first and stops
			// at the first missing number.
			for (int i = 1; i <= vias.Count; i++) 
			{
				ViaPoint via = vias[i-1];
				viaBuilder.Append("via" + i.ToString() + "nametext§" + via.Point.Name);
				if (via.Point.PlaceName != null)
				{
					viaBuilder.Append("$via" + i.ToString() + "placetext§" + via.Point.PlaceName);
				}
				viaBuilder.Append("$via" + i.ToString() + "coordx§" + via.Point.CoordX.ToString());
				viaBuilder.Append("$via" + i.ToString() + "coordy§" + via.Point.CoordY.ToString());
				viaBuilder.Append("$via" + i.ToString() + "placeid§" + via.Point.PlaceID.ToString());
				viaBuilder.Append("$via" + i.ToString() + "omc§" + via.Point.Omc.ToString());
				if (via.Point.StatelessID != null)
				{
					viaBuilder.Append("$via" + i.ToString() + "statelessid§" + via.Point.StatelessID);
				}
				viaBuilder.Append("$type_via" + i.ToString() + "§" + via.Point.Type);
				if (via.Point.PlatformString != null)
				{
					viaBuilder.Append("$via" + i.ToString() + "platform§" + via.Point.PlatformString);
				}
				viaBuilder.Append("$via" + i.ToString() + "id§" + via.Point.Id);
				viaBuilder.Append("$via" + i.ToString() + "interchangedur§" + via.InterchangeDuration.ToString());
				// A Mot of -1 leaves the interchangemot key out, so parsing keeps the ViaPoint's
				// default Mot.
				if(via.Mot != -1) {
					viaBuilder.Append("$via" + i.ToString() + "interchangemot§" + via.Mot.ToString());
				}
			}
			return viaBuilder.ToString();
		}

		
		/// <summary>
		/// tileId must not be null, since Equals is called on it. "App" gives the primary tile, and
		/// the departure_ and trips_ prefixes give pinned tiles whose data is parsed from
		/// tileArguments. Any other ID gives an Unknown tile with an empty Data map.
		/// </summary>
		public EvletroSecondaryTile ParseTile(String tileId, String tileArguments)
        {
			EvletroSecondaryTile res = null;
			if(tileId.Equals("App")){
				res = new EvletroSecondaryTile(TileTypes.PrimaryTile);
			} else if(tileId.StartsWith("departure_")) {
				res = new EvletroSecondaryTile(TileTypes.PinnedDeparture, ParsePinnedDepartureArguments(tileArguments));
			} else if(tileId.StartsWith("trips_")) {
				res = new EvletroSecondaryTile(TileTypes.PinnedTrip, ParsePinnedTripArguments(tileArguments));
			} else {
				res = new EvletroSecondaryTile(TileTypes.Unknown);
			}
			return res;
		}

		/// <summary>
		/// Only the first calculate= segment is used. For example,
		/// "calculate=originnametext§Main$origincoordx§1.5" becomes
		/// "originnametext=Main&amp;origincoordx=1.5" and then {originnametext: Main, origincoordx:
		/// 1.5}. The stop is stored under DeparturePoint; without such a segment the result is
		/// empty.
		/// </summary>
		private Dictionary<String, Object> ParsePinnedDepartureArguments(String tileArguments)
        {
			Dictionary<String, Object> data = new Dictionary<String, Object>();
			if(tileArguments != null) {
				String[] temp = tileArguments.Split('&');
				foreach(String s in temp) {
					if(s.StartsWith("calculate=")) {
						// Index 1 is the text after the first '='. The value uses '§' in place of
						// '=', so this split leaves it whole until the Replace calls below restore
						// it.
						String s1 = s.Split('=')[1];
						data.AddOrReplace("DeparturePoint", ParseOriginOdv(BuildDictionaryFromString(s1.Replace('$', '&').Replace('§', '='))));
						break;
					}
				}
			}
			return data;
		}

		/// <summary>
		/// Origin and Destination are always stored. Vias is stored only when at least via1nametext
		/// exists, so a trip without vias has no Vias key.
		/// </summary>
		private Dictionary<String, Object> ParsePinnedTripArguments(String tileArguments)
        {
			Dictionary<String, Object> data = new Dictionary<String, Object>();
			if(tileArguments != null) {
				String[] temp = tileArguments.Split('&');
				foreach(String s in temp) {
					if(s.StartsWith("calculate=")) {
						String s1 = s.Split('=')[1];
						Dictionary<String, String> dict = BuildDictionaryFromString(s1.Replace('$', '&').Replace('§', '='));
						data.AddOrReplace("Origin", ParseOriginOdv(dict));
						data.AddOrReplace("Destination", ParseDestinationOdv(dict));
						List<ViaPoint> vias = ParseViaPoints(dict);
						if(vias != null) {
							data.AddOrReplace("Vias", vias);
						}
						break;
					}
				}
			}
			return data;
		}

		/// <summary>
		/// Name, place text, Id and Type come back null when their keys are absent, because
		/// TryGetValue sets val to null. The four numeric keys must be present and parsable;
		/// otherwise Parse throws and the whole tile parse fails.
		/// </summary>
		private Odv ParseDestinationOdv(Dictionary<String, String> args)
        {
			Odv res = new Odv();
            String val = null;
            args.TryGetValue("destnametext", out val);
			res.Name = val;

            args.TryGetValue("destplacetext", out val);
            res.PlaceName = val;

            // Id is first taken from name_destination and is replaced by destid when that key
            // exists; Type likewise prefers desttype over type_dest.
            args.TryGetValue("name_destination", out val);
            res.Id = val;
            if(args.ContainsKey("destid")) {
				args.TryGetValue("destid", out val);
				res.Id = val;
            }

            args.TryGetValue("type_dest", out val);
            res.Type = val;
            if(args.ContainsKey("desttype")) {
                args.TryGetValue("desttype", out val);
				res.Type = val;
            }

            args.TryGetValue("destcoordx", out val);
            res.CoordX = Double.Parse(val);

            args.TryGetValue("destcoordy", out val);
            res.CoordY = Double.Parse(val);

            args.TryGetValue("destplaceid", out val);
            res.PlaceID = Int32.Parse(val);

            args.TryGetValue("destomc", out val);
            res.Omc = Int32.Parse(val);

            // Stateless ID and platform are assigned only when present, so an absent key keeps
            // whatever the Odv constructor set.
            if(args.TryGetValue("deststatelessid", out val)) {
				res.StatelessID = val;
            }

			if(args.TryGetValue("destplatform", out val)) {
				res.PlatformString = val;
			}
			return res;
		}

		/// <summary>
		/// Mirrors ParseDestinationOdv with origin keys; here originid is the first Id source, and
		/// originstopid overrides it.
		/// </summary>
		private Odv ParseOriginOdv(Dictionary<String, String> args)
        {
			Odv res = new Odv();
            String val = null;
            args.TryGetValue("originnametext", out val);
			res.Name = val;

            args.TryGetValue("originplacetext", out val);
            res.PlaceName = val;

            args.TryGetValue("originid", out val);
            res.Id = val;
            if(args.ContainsKey("originstopid")) {
				args.TryGetValue("originstopid", out val);
				res.Id = val;
            }

            args.TryGetValue("type_origin", out val);
            res.Type = val;
            if(args.ContainsKey("origintype")) {
                args.TryGetValue("origintype", out val);
				res.Type = val;
            }

            args.TryGetValue("origincoordx", out val);
            res.CoordX = Double.Parse(val);

            args.TryGetValue("origincoordy", out val);
            res.CoordY = Double.Parse(val);

            args.TryGetValue("originplaceid", out val);
            res.PlaceID = Int32.Parse(val);

            args.TryGetValue("originomc", out val);
            res.Omc = Int32.Parse(val);

            if(args.TryGetValue("originstatelessid", out val)) {
				res.StatelessID = val;
            }

			if(args.TryGetValue("originplatform", out val)) {
				res.PlatformString = val;
			}
			return res;
		}

		/// <summary>
		/// Reads via1, via2 and so on until a number has no nametext key, so a gap in the numbering
		/// ends the list early. Returns null when even via1 is missing.
		/// </summary>
		private List<ViaPoint> ParseViaPoints(Dictionary<String, String> args)
        {
			List<ViaPoint> vias =  null;
			// stop if via<counter>nametext is not contained in tileArguments
   
            ViaPoint via = null;
            Odv odv = null;
            for(Int32 counter = 1; args.ContainsKey("via" + counter.ToString() + "nametext"); counter++) {
				via = new ViaPoint();
				odv = new Odv();
				via.Point = odv;

                String val = null;
                args.TryGetValue("via" + counter.ToString() + "nametext", out val);
				odv.Name = val;

				args.TryGetValue("via" + counter.ToString() + "placetext", out val);
                odv.PlaceName = val;

				args.TryGetValue("via" + counter.ToString() + "id", out val);
                odv.Id = val;

				args.TryGetValue("type_via" + counter.ToString(), out val);
                odv.Type = val;

				args.TryGetValue("via" + counter.ToString() + "coordx", out val);
                odv.CoordX = Double.Parse(val);

				args.TryGetValue("via" + counter.ToString() + "coordy", out val);
                odv.CoordY = Double.Parse(val);

				args.TryGetValue("via" + counter.ToString() + "placeid", out val);
                odv.PlaceID = Int32.Parse(val);

				args.TryGetValue("via" + counter.ToString() + "omc", out val);
                odv.Omc = Int32.Parse(val);

                // Unlike the origin and destination parsers, this sets stateless ID and platform
                // to null when their keys are absent.
                args.TryGetValue("via" + counter.ToString() + "statelessid", out val);
                odv.StatelessID = val;

                args.TryGetValue("via" + counter.ToString() + "platform", out val);
                odv.PlatformString = val;

                // Interchange duration and Mot keep the ViaPoint defaults when their keys are
                // missing.
                if(args.TryGetValue("via" + counter.ToString() + "interchangedur", out val)) {
					via.InterchangeDuration = Int32.Parse(val);
				}
				if(args.TryGetValue("via" + counter.ToString() + "interchangemot", out val)) {
					via.Mot = Int32.Parse(val);
				}

				if(vias == null) {
					vias = new List<ViaPoint>();
				}
				vias.Add(via);
			}
			return vias;
		}

		/// <summary>
		/// Raises the static event with this helper as the sender; does nothing while there are no
		/// subscribers.
		/// </summary>
		public void FireSecondaryTileCallEvent(EvletroSecondaryTile tile)
		{
			if(OnSecondaryTileCalled != null) {
				OnSecondaryTileCalled(this, tile);
			}
        }
    }
}
