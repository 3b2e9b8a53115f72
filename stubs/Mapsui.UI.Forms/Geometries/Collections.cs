// Stand-in for Mapsui 2.x (not served here): Mapsui.Geometries Polygon, MultiLineString and MultiPolygon.
using System.Collections.Generic;
using System.Linq;

namespace Mapsui.Geometries
{
    public class Polygon : Geometry
    {
        public Polygon(LinearRing exteriorRing, IEnumerable<LinearRing> interiorRings = null)
        {
            ExteriorRing = exteriorRing;
            InteriorRings = new List<LinearRing>(interiorRings ?? Enumerable.Empty<LinearRing>());
        }

        public LinearRing ExteriorRing { get; set; } = new LinearRing();
        public IList<LinearRing> InteriorRings { get; set; } = new List<LinearRing>();

        public override BoundingBox BoundingBox => ExteriorRing?.BoundingBox;

        /// <summary>
        /// 0 inside the exterior ring but outside every hole, else the distance to the nearest ring.
        /// </summary>
        public override double Distance(Point point)
        {
            if (ExteriorRing == null)
            {
                return double.MaxValue;
            }

            if (ExteriorRing.IsPointWithin(point) && !InteriorRings.Any(r => r.IsPointWithin(point)))
            {
                return 0;
            }

            return MinDistance(new Geometry[] { ExteriorRing }.Concat(InteriorRings), point);
        }
    }

    public class MultiLineString : Geometry
    {
        public IList<LineString> LineStrings { get; set; } = new List<LineString>();

        public int NumGeometries => LineStrings.Count;

        public override BoundingBox BoundingBox => JoinBoxes(LineStrings);

        public override double Distance(Point point)
        {
            return MinDistance(LineStrings, point);
        }
    }

    public class MultiPolygon : Geometry
    {
        public IList<Polygon> Polygons { get; set; } = new List<Polygon>();

        public override BoundingBox BoundingBox => JoinBoxes(Polygons);

        public override double Distance(Point point)
        {
            return MinDistance(Polygons, point);
        }
    }
}
