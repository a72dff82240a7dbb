/*
 * Reads and writes a map tile's GIS objects in a compact binary format: a format byte, the tile
 * coordinate, then a run of objects that lasts until the end of the stream. Each object starts
 * with a shared header, including its geometry, and is followed by a tail that depends on its
 * type: nothing for areas, four Int32 values for lines and a length-prefixed icon name for points.
 * Writing emits all areas, then all lines, then all points. Reading dispatches on each header's
 * type byte, so it accepts any order. Each read must consume exactly the bytes the matching write
 * produced, or every later object is misread.
 */
using System;
using Com.Evletro.Common.Util.Basic;
using System.IO;
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Basic;

namespace Com.Evletro.Common.Maps.GIS
{
    public static class EvletroGisSerializer
    {
        #region Fields
        /// <summary>
        /// First byte of every stream; DeserializeObjects returns null when a stream starts with
        /// any other byte.
        /// </summary>
        private const byte BinaryFormatID = 0x8;
        #endregion

        #region Public Methods
        public static EvletroGisObjects DeserializeObjects(Stream stream)
        {
            // The read loop and CheckCount both rely on Position and Length, which a non-seekable
            // stream cannot provide, so such a stream is first copied whole into memory and read
            // from offset 0.
            if (!stream.CanSeek)
            {
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                buffer.Position = 0;
                stream = buffer;
            }

            var reader = new BinaryReader(stream);

            var value = reader.ReadByte();
            // A wrong format byte ends the read with null after consuming only that byte, so
            // callers must check for null rather than expect an exception.
            if (value != BinaryFormatID)
            {
                return null;
            }

            var coord = DeserializeMapTileCoord(reader);
            var gisAreas = new List<Com.Evletro.Common.Maps.GIS.EvletroGisArea>();
            var gisLines = new List<Com.Evletro.Common.Maps.GIS.EvletroGisLine>();
            var gisPoints = new List<Com.Evletro.Common.Maps.GIS.EvletroGisPoint>();

            // One builder is reused for every object, and DeserializeGisObject fills it through
            // ref, so the struct is updated in place rather than copied.
            GisObjectBuilder gisObject = default(GisObjectBuilder);

            // The end test compares the position with the length, so it does not depend on the
            // next bytes forming a valid character.
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                // Clearing is needed because DeserializeGisObject sets Name only when the stored
                // length is positive; without it, a nameless object would keep the previous
                // object's name.
                gisObject.Clear();
                DeserializeGisObject(reader, ref gisObject);
                switch (gisObject.GisType)
                {
                    case EvletroGisType.Area:
                        {
                            var gisArea = DeserializeGisArea(reader, ref gisObject);
                            gisAreas.Add(gisArea);
                            break;
                        }
                    case EvletroGisType.Line:
                        {
                            var gisLine = DeserializeGisLine(reader, ref gisObject);
                            gisLines.Add(gisLine);
                            break;
                        }
                    case EvletroGisType.Point:
                        {
                            var gisPoint = DeserializeGisPoint(reader, ref gisObject);
                            gisPoints.Add(gisPoint);
                            break;
                        }
                    // Generic objects have their header and geometry read but no tail, and they
                    // are left out of the result.
                    case EvletroGisType.Generic:
                        {
                            break;
                        }
                }
            }

            return new EvletroGisObjects(gisAreas, gisLines, gisPoints, coord);
        }

        /// <summary>
        /// Disposing the BinaryWriter also closes the given stream, so the caller cannot keep using
        /// that stream after this call.
        /// </summary>
        public static void SerializeObjects(EvletroGisObjects objects, Stream stream)
        {
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(BinaryFormatID);
                SerializeMapTileCoord(objects.Coord, writer);

                foreach (var gisArea in objects.Areas)
                {
                    SerializeGisArea(gisArea, writer);
                }

                foreach (var gisLine in objects.Lines)
                {
                    SerializeGisLine(gisLine, writer);
                }

                foreach (var gisPoint in objects.Points)
                {
                    SerializeGisPoint(gisPoint, writer);
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes the header shared by all object types in the exact order DeserializeGisObject
        /// reads it: type byte, Id, SortKey, center X and Y, Level, ZIndex, DrawClass, name,
        /// geometry.
        /// </summary>
        private static void SerializeGisObject(EvletroGisObject gisObject, BinaryWriter writer)
        {
            writer.Write((byte)gisObject.GisType);
            writer.Write(gisObject.Id);
            writer.Write(gisObject.SortKey);
            // The center is narrowed to a 4-byte float, so coordinates come back with float
            // precision only; the reader rebuilds the Point from these two floats.
            writer.Write((float)gisObject.Center.X);
            writer.Write((float)gisObject.Center.Y);
            writer.Write(gisObject.Level);
            writer.Write(gisObject.ZIndex);
            writer.Write(gisObject.DrawClass);
            // A null name and an empty name are both stored as length 0, and both read back as
            // null. The length counts chars, and BinaryWriter encodes them with its encoding
            // (UTF-8 by default), so the byte count can be larger than the stored length.
            if (gisObject.Name == null)
            {
                writer.Write((Int32)0);
            }
            else
            {
                var name = gisObject.Name.ToCharArray();
                writer.Write(name.Length);
                writer.Write(name);
            }

            SerializeGeometry(gisObject.Geometry, writer);
        }


        /// <summary>
        /// Holds the header fields of the object being read until the type is known and the
        /// type-specific tail reader can build the final object.
        /// </summary>
        private struct GisObjectBuilder
        {
            public long Id;
            public EvletroGisType GisType;
            public long SortKey;
            public float CoordX;
            public float CoordY;
            public int Level;
            public int ZIndex;
            public int DrawClass;
            public string Name;
            public EvletroGisGeometry Geometry;

            public void Clear()
            {
                Id = default;
                GisType = default;
                SortKey = default;
                CoordX = default;
                CoordY = default;
                Level = default;
                ZIndex = default;
                DrawClass = default;
                Name = default;
                Geometry = default;
            }
        }

        private static void DeserializeGisObject(BinaryReader reader, ref GisObjectBuilder builder)
        {
            // The type byte comes first so that the caller can choose the tail reader once this
            // method returns. Id and SortKey are read as Int64, so the writer must emit 8 bytes
            // for each.
            builder.GisType = (EvletroGisType)reader.ReadByte();
            builder.Id = reader.ReadInt64();
            builder.SortKey = reader.ReadInt64();
            builder.CoordX = reader.ReadSingle();
            builder.CoordY = reader.ReadSingle();
            builder.Level = reader.ReadInt32();
            builder.ZIndex = reader.ReadInt32();
            builder.DrawClass = reader.ReadInt32();
            // A zero or negative length leaves Name unset and reads no characters; a positive
            // length is checked against a minimum of 1 byte per char before ReadChars runs.
            var len = reader.ReadInt32();
            if (len > 0)
            {
                CheckCount(reader, len, 1);
                builder.Name = new string(reader.ReadChars(len));
            }

            builder.Geometry = DeserializeGeometry(reader);
        }

        #region Geometry
        /// <summary>
        /// Writes the geometry type as an Int32, then the payload for Point, LineString, Polygon or
        /// MultiPolygon; any other type is written as its tag alone.
        /// </summary>
        private static void SerializeGeometry(EvletroGisGeometry geometry, BinaryWriter writer)
        {
            writer.Write((Int32)geometry.Type);

            switch (geometry.Type)
            {
                case EvletroGisGeometry.GeometryType.Point:
                    {
                        var realGeom = geometry as GisPoint;
                        SerializePoint(realGeom.Point, writer);
                        break;
                    }
                case EvletroGisGeometry.GeometryType.LineString:
                    {
                        var realGeom = geometry as LineString;
                        SerializePoints(realGeom.Points, writer);
                        break;
                    }
                case EvletroGisGeometry.GeometryType.Polygon:
                    {
                        var realGeom = geometry as Polygon;
                        SerializePolygon(realGeom.Points, writer);
                        break;
                    }
                case EvletroGisGeometry.GeometryType.MultiPolygon:
                    {
                        var realGeom = geometry as MultiPolygon;
                        SerializeMultiPolygon(realGeom.Polygons, writer);
                        break;
                    }
            }

        }

        /// <summary>
        /// Mirrors SerializeGeometry: an unrecognised type tag reads no payload and yields null.
        /// </summary>
        private static EvletroGisGeometry DeserializeGeometry(BinaryReader reader)
        {
            var geomType = (Com.Evletro.Common.Maps.GIS.EvletroGisGeometry.GeometryType)reader.ReadInt32();
            switch (geomType)
            {
                case EvletroGisGeometry.GeometryType.Point:
                    {
                        var point = DeserializePoint(reader);
                        return new GisPoint(point);
                    }
                case EvletroGisGeometry.GeometryType.LineString:
                    {
                        var points = DeserializePoints(reader);
                        return new LineString(points);
                    }
                case EvletroGisGeometry.GeometryType.Polygon:
                    {
                        var polygon = DeserializePolygon(reader);
                        return new Polygon(polygon);
                    }
                case EvletroGisGeometry.GeometryType.MultiPolygon:
                    {
                        var multiPolygon = DeserializeMultiPolygon(reader);
                        return new MultiPolygon(multiPolygon);
                    }
            }
            return null;
        }

        /// <summary>
        /// A multipolygon is a count followed by that many polygons; a null or empty array is
        /// written as count 0 and reads back as null, not as an empty array.
        /// </summary>
        private static void SerializeMultiPolygon(Point[][][] polygons, BinaryWriter writer)
        {
            if (polygons == null || polygons.Length == 0)
            {
                writer.Write((Int32)0);
                return;
            }

            writer.Write(polygons.Length);
            foreach (var polygon in polygons)
            {
                SerializePolygon(polygon, writer);
            }
        }

        private static Point[][][] DeserializeMultiPolygon(BinaryReader reader)
        {
            int numPoly = reader.ReadInt32();
            if (numPoly == 0)
            {
                return null;
            }

            // Every polygon takes at least 4 bytes for its own route count, so that is the minimum
            // size used to reject counts the remaining data cannot hold.
            CheckCount(reader, numPoly, sizeof(Int32));
            var routes = new Point[numPoly][][];
            for (int i = 0; i < numPoly; i++)
            {
                routes[i] = DeserializePolygon(reader);
            }

            return routes;
        }

        /// <summary>
        /// A polygon is a route count followed by its routes, each a point count and then its
        /// points; the null-or-empty-to-0 rule applies at every level.
        /// </summary>
        private static void SerializePolygon(Point[][] routes, BinaryWriter writer)
        {
            if (routes == null || routes.Length == 0)
            {
                writer.Write((Int32)0);
                return;
            }

            writer.Write(routes.Length);
            foreach (var route in routes)
            {
                SerializePoints(route, writer);
            }
        }

        private static Point[][] DeserializePolygon(BinaryReader reader)
        {
            int numRoutes = reader.ReadInt32();
            if (numRoutes == 0)
            {
                return null;
            }

            // Each route needs at least its 4-byte point count.
            CheckCount(reader, numRoutes, sizeof(Int32));
            var routes = new Point[numRoutes][];
            for (int i = 0; i < numRoutes; i++)
            {
                // A route stored with count 0 comes back as a null entry inside this array.
                routes[i] = DeserializePoints(reader);
            }

            return routes;
        }

        private static void SerializePoints(Point[] route, BinaryWriter writer)
        {
            if (route == null || route.Length == 0)
            {
                writer.Write((Int32)0);
                return;
            }

            writer.Write(route.Length);
            foreach (var point in route)
            {
                SerializePoint(point, writer);
            }
        }

        private static Point[] DeserializePoints(BinaryReader reader)
        {
            int len = reader.ReadInt32();
            if (len == 0)
            {
                return null;
            }

            // Each point is two doubles, so 16 bytes. For example, with 100 bytes left the largest
            // accepted count is 100 / 16 = 6 in integer division, so a stored count of 7 throws
            // InvalidDataException before any array is allocated.
            CheckCount(reader, len, 2 * sizeof(double));
            var points = new Point[len];
            for (int i = 0; i < len; i++)
            {
                points[i] = DeserializePoint(reader);
            }

            return points;
        }

        /// <summary>
        /// Guards array sizes read from the data. A negative count always throws, and on a seekable
        /// stream so does a count whose elements, at minElementSize bytes each, could not fit in
        /// the bytes that remain. On a non-seekable stream only the sign is checked, but
        /// DeserializeObjects always passes in a seekable one.
        /// </summary>
        private static void CheckCount(BinaryReader reader, int count, int minElementSize)
        {
            var stream = reader.BaseStream;
            if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize))
            {
                throw new InvalidDataException("Element count " + count + " does not fit the remaining data.");
            }
        }

        /// <summary>
        /// DeserializePoint reads two doubles, so the X and Y written here must be 8-byte doubles
        /// for the stream to stay aligned.
        /// </summary>
        public static void SerializePoint(Point point, BinaryWriter writer)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
        }

        public static Point DeserializePoint(BinaryReader reader)
        {
            var x = reader.ReadDouble();
            var y = reader.ReadDouble();
            return new Point(x, y);
        }
        #endregion

        #region MapTileCoord
        /// <summary>
        /// Written in X, Y, Z, Size order; DeserializeMapTileCoord reads the four values back as
        /// Int32.
        /// </summary>
        public static void SerializeMapTileCoord(MapTileCoord coord, BinaryWriter writer)
        {
            writer.Write(coord.X);
            writer.Write(coord.Y);
            writer.Write(coord.Z);
            writer.Write(coord.Size);
        }

        private static MapTileCoord DeserializeMapTileCoord(BinaryReader reader)
        {
            var x = reader.ReadInt32();
            var y = reader.ReadInt32();
            var z = reader.ReadInt32();
            var size = reader.ReadInt32();

            return new MapTileCoord(x, y, z, size);
        }
        #endregion

        #region GisArea
        private static void SerializeGisArea(EvletroGisArea gisArea, BinaryWriter writer)
        {
            SerializeGisObject(gisArea, writer);
        }

        /// <summary>
        /// Areas have no tail, so the reader is not touched and the area is built entirely from the
        /// header.
        /// </summary>
        private static EvletroGisArea DeserializeGisArea(BinaryReader reader, ref GisObjectBuilder builder)
        {
            return new EvletroGisArea(builder.Id, builder.DrawClass, builder.GisType, builder.SortKey, new Point(builder.CoordX, builder.CoordY), builder.Level, builder.ZIndex, builder.Name, builder.Geometry);
        }
        #endregion

        #region GisLine
        /// <summary>
        /// The line tail follows the header: EndNiveau, then Allowed, AllowedForward and
        /// AllowedBackward, each nullable value stored as Int32.MinValue when it has no value.
        /// </summary>
        private static void SerializeGisLine(EvletroGisLine gisLine, BinaryWriter writer)
        {
            SerializeGisObject(gisLine, writer);

            writer.Write(gisLine.EndNiveau);

            writer.Write(gisLine.Allowed.GetValueOrDefault(Int32.MinValue));

            writer.Write(gisLine.AllowedForward.GetValueOrDefault(Int32.MinValue));

            writer.Write(gisLine.AllowedBackward.GetValueOrDefault(Int32.MinValue));
        }

        private static EvletroGisLine DeserializeGisLine(BinaryReader reader, ref GisObjectBuilder builder)
        {
            // The header Level is used as the start level and is passed both as the object's level
            // and as the line's start level.
            var startLevel = builder.Level;
            var endLevel = reader.ReadInt32();
            var allowed = reader.ReadInt32();
            var allowedForward = reader.ReadInt32();
            var allowedBackward = reader.ReadInt32();

            var gisLine = new EvletroGisLine(builder.Id, builder.DrawClass, builder.GisType, builder.SortKey, new Point(builder.CoordX, builder.CoordY), startLevel, builder.ZIndex, builder.Name, builder.Geometry, startLevel, endLevel);

            // Int32.MinValue marks a missing value, so these properties are assigned only for
            // other numbers. A real Int32.MinValue cannot round-trip and is left as the
            // constructor sets it.
            if (allowed != Int32.MinValue)
            {
                gisLine.Allowed = allowed;
            }

            if (allowedForward != Int32.MinValue)
            {
                gisLine.AllowedForward = allowedForward;
            }

            if (allowedBackward != Int32.MinValue)
            {
                gisLine.AllowedBackward = allowedBackward;
            }

            return gisLine;
        }
        #endregion


        #region GisPoint
        /// <summary>
        /// The point tail is the icon name, stored like the object name: a char count, then the
        /// chars, with null written as 0.
        /// </summary>
        private static void SerializeGisPoint(EvletroGisPoint gisPoint, BinaryWriter writer)
        {
            SerializeGisObject(gisPoint, writer);
            if (gisPoint.BitmapName == null)
            {
                writer.Write((Int32)0);
                return;
            }

            var name = gisPoint.BitmapName.ToCharArray();
            writer.Write(name.Length);
            writer.Write(name);
        }

        /// <summary>
        /// The header, including its geometry, has already been consumed and the icon name follows
        /// it; a zero or negative length leaves the icon null.
        /// </summary>
        private static EvletroGisPoint DeserializeGisPoint(BinaryReader reader, ref GisObjectBuilder builder)
        {
            string icon = null;
            var len = reader.ReadInt32();
            if (len > 0)
            {
                CheckCount(reader, len, 1);
                icon = new string(reader.ReadChars(len));
            }
            return new EvletroGisPoint(builder.Id, builder.DrawClass, builder.GisType, builder.SortKey, new Point(builder.CoordX, builder.CoordY), builder.Level, builder.ZIndex, builder.Name, icon);
        }

        #endregion

        #endregion
    }
}
