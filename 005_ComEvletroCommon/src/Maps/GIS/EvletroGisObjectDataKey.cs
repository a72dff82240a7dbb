/*
 * Identifies a tile by column, row and zoom level, with value equality over those three fields and
 * a shared sentinel key of (-1, -1, -1).
 */
namespace Com.Evletro.Common.Maps.GIS
{
    public struct EvletroGisObjectDataKey
	{
		public static readonly EvletroGisObjectDataKey Invalid = new EvletroGisObjectDataKey(-1, -1, -1);

		public readonly int X;
		public readonly int Y;
		public readonly int Zoomlevel;

		public EvletroGisObjectDataKey(int x, int y, int zoomlevel)
		{
			X = x;
			Y = y;
			Zoomlevel = zoomlevel;
		}

		/// <summary>
		/// True only when all three fields equal the sentinel; a key with just one field at -1
		/// still counts as valid.
		/// </summary>
		public bool IsInvalid()
		{
			return X == Invalid.X && Y == Invalid.Y && Zoomlevel == Invalid.Zoomlevel;
		}

		/// <summary>
		/// Any other type, or null, compares unequal; two keys match only when X, Y and Zoomlevel
		/// all match.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is EvletroGisObjectDataKey))
			{
				return false;
			}

			EvletroGisObjectDataKey key = (EvletroGisObjectDataKey)obj;
			return X == key.X && Y == key.Y && Zoomlevel == key.Zoomlevel;
		}

		public override int GetHashCode()
		{
			int hashCode = 1711608403;
			hashCode = hashCode * -1521134295 + base.GetHashCode();
			hashCode = hashCode * -1521134295 + X.GetHashCode();
			hashCode = hashCode * -1521134295 + Y.GetHashCode();
			hashCode = hashCode * -1521134295 + Zoomlevel.GetHashCode();
			return hashCode;
		}
	}
}
