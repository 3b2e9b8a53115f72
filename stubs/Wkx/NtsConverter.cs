// Stand-in for the Wkx library (not served here): conversion between Wkx types and NetTopologySuite geometries.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using Nts = NetTopologySuite.Geometries;

namespace Wkx
{
    internal static class NtsConverter
    {
        private static readonly GeometryFactory Factory = NtsGeometryServices.Instance.CreateGeometryFactory();

        internal static bool HasZ(Dimension dimension)
        {
            return dimension == Dimension.XYZ || dimension == Dimension.XYZM;
        }

        internal static bool HasM(Dimension dimension)
        {
            return dimension == Dimension.XYM || dimension == Dimension.XYZM;
        }

        internal static Ordinates OrdinatesOf(Dimension dimension)
        {
            Ordinates ordinates = Ordinates.XY;
            if (HasZ(dimension))
            {
                ordinates |= Ordinates.Z;
            }

            if (HasM(dimension))
            {
                ordinates |= Ordinates.M;
            }

            return ordinates;
        }

        /// <summary>
        /// Every part is written with the given dimension; a missing Z or M becomes NaN.
        /// </summary>
        internal static Nts.Geometry ToNts(Geometry geometry, Dimension dimension)
        {
            Nts.Geometry result = Convert(geometry, HasZ(dimension), HasM(dimension));
            result.SRID = geometry.Srid ?? 0;
            return result;
        }

        /// <summary>
        /// The result and its parts get Dimension set from the NTS coordinate sequences; an SRID of 0
        /// (none) gives a null Srid.
        /// </summary>
        internal static Geometry FromNts(Nts.Geometry geometry)
        {
            Geometry result = Convert(geometry);
            if (geometry.SRID > 0)
            {
                result.Srid = geometry.SRID;
            }

            return result;
        }

        private static Nts.Geometry Convert(Geometry geometry, bool hasZ, bool hasM)
        {
            switch (geometry)
            {
                case Point point:
                    return Factory.CreatePoint(ToSequence(point.GetPoints().ToList(), hasZ, hasM));
                case LineString line:
                    return Factory.CreateLineString(ToSequence(line.Points, hasZ, hasM));
                case Polygon polygon:
                    if (polygon.Rings.Count == 0)
                    {
                        return Factory.CreatePolygon();
                    }

                    var rings = polygon.Rings.Select(r => Factory.CreateLinearRing(ToSequence(r.Points, hasZ, hasM))).ToList();
                    return Factory.CreatePolygon(rings[0], rings.Skip(1).ToArray());
                case MultiLineString multiLine:
                    return Factory.CreateMultiLineString(
                        multiLine.Geometries.Select(g => (Nts.LineString)Convert(g, hasZ, hasM)).ToArray());
                case MultiPolygon multiPolygon:
                    return Factory.CreateMultiPolygon(
                        multiPolygon.Geometries.Select(g => (Nts.Polygon)Convert(g, hasZ, hasM)).ToArray());
                // Any other type, such as a multipoint or a geometry collection, throws
                // NotSupportedException here. The Wkx library's serializers write those types too,
                // so this stub does less than they do.
                default:
                    throw new NotSupportedException("Geometry type not supported: " + geometry.GetType().Name);
            }
        }

        private static CoordinateSequence ToSequence(List<Point> points, bool hasZ, bool hasM)
        {
            int dimension = 2 + (hasZ ? 1 : 0) + (hasM ? 1 : 0);
            CoordinateSequence sequence = Factory.CoordinateSequenceFactory.Create(points.Count, dimension, hasM ? 1 : 0);
            for (int i = 0; i < points.Count; i++)
            {
                sequence.SetX(i, points[i].X.Value);
                sequence.SetY(i, points[i].Y.Value);
                if (hasZ)
                {
                    sequence.SetZ(i, points[i].Z ?? double.NaN);
                }

                if (hasM)
                {
                    sequence.SetM(i, points[i].M ?? double.NaN);
                }
            }

            return sequence;
        }

        private static Geometry Convert(Nts.Geometry geometry)
        {
            switch (geometry)
            {
                case Nts.Point point:
                    if (point.IsEmpty)
                    {
                        return new Point();
                    }

                    var result = FromSequence(point.CoordinateSequence)[0];
                    result.Dimension = DimensionOf(point.CoordinateSequence);
                    return result;
                case Nts.LineString line:
                    return new LineString(FromSequence(line.CoordinateSequence)) { Dimension = DimensionOf(line.CoordinateSequence) };
                case Nts.Polygon polygon:
                    var rings = new List<LineString>();
                    if (!polygon.IsEmpty)
                    {
                        rings.Add((LineString)Convert(polygon.Shell));
                        rings.AddRange(polygon.Holes.Select(h => (LineString)Convert(h)));
                    }

                    return new Polygon(rings) { Dimension = DimensionOf(polygon.Shell.CoordinateSequence) };
                case Nts.MultiLineString multiLine:
                    var lines = new MultiLineString(multiLine.Geometries.Select(g => (LineString)Convert(g)));
                    lines.Dimension = lines.Geometries.Count == 0 ? Dimension.XY : lines.Geometries[0].Dimension;
                    return lines;
                case Nts.MultiPolygon multiPolygon:
                    var polygons = new MultiPolygon(multiPolygon.Geometries.Select(g => (Polygon)Convert(g)));
                    polygons.Dimension = polygons.Geometries.Count == 0 ? Dimension.XY : polygons.Geometries[0].Dimension;
                    return polygons;
                // The same gap applies when reading. A multipoint or geometry collection parsed by
                // NTS throws NotSupportedException here, while the Wkx library reads both.
                default:
                    throw new NotSupportedException("Geometry type not supported: " + geometry.GeometryType);
            }
        }

        private static List<Point> FromSequence(CoordinateSequence sequence)
        {
            var points = new List<Point>();
            for (int i = 0; i < sequence.Count; i++)
            {
                double? z = sequence.HasZ ? ToNullable(sequence.GetZ(i)) : null;
                double? m = sequence.HasM ? ToNullable(sequence.GetM(i)) : null;
                points.Add(new Point(sequence.GetX(i), sequence.GetY(i), z, m));
            }

            return points;
        }

        private static double? ToNullable(double value)
        {
            return double.IsNaN(value) ? (double?)null : value;
        }

        private static Dimension DimensionOf(CoordinateSequence sequence)
        {
            if (sequence.HasZ)
            {
                return sequence.HasM ? Dimension.XYZM : Dimension.XYZ;
            }

            return sequence.HasM ? Dimension.XYM : Dimension.XY;
        }
    }
}
