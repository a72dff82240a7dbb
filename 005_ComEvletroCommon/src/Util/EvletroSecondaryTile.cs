/*
 * Pairs a tile type with a data map. The first constructor starts an empty map; the second keeps
 * the given dictionary reference itself.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util
{
	public class EvletroSecondaryTile
	{
		
		public TileTypes Type { get; private set; }
		public Dictionary<String, Object> Data { get; private set; }

		public EvletroSecondaryTile(TileTypes type)
		{
			this.Type = type;
			this.Data = new Dictionary<String, Object>();
		}
		
		public EvletroSecondaryTile(TileTypes type, Dictionary<string, Object> data)
		{
			this.Type = type;
			this.Data = data;
		}
	}
}
