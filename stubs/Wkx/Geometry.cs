// Stand-in for the Wkx library (not served here): geometry base class and dimension enum.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Wkx
{
    public enum Dimension
    {
        XY,
        XYZ,
        XYM,
        XYZM
    }

    public abstract class Geometry
    {
        private Dimension? dimension;

        public int? Srid { get; set; }

        /// <summary>
        /// The value set explicitly, otherwise inferred from the points (any Z gives Z, any M gives M).
        /// </summary>
        public Dimension Dimension
        {
            get
            {
                if (this.dimension.HasValue)
                {
                    return this.dimension.Value;
                }

                var points = this.GetPoints().ToList();
                bool hasZ = points.Any(p => p.Z.HasValue);
                bool hasM = points.Any(p => p.M.HasValue);
                return hasZ ? (hasM ? Dimension.XYZM : Dimension.XYZ) : (hasM ? Dimension.XYM : Dimension.XY);
            }
            set
            {
                this.dimension = value;
            }
        }

        internal abstract IEnumerable<Point> GetPoints();

        public static Geometry Deserialize<T>(string value) where T : IGeometrySerializer, new()
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
            {
                return new T().Deserialize(stream);
            }
        }

        public string SerializeString<T>() where T : IGeometrySerializer, new()
        {
            return Encoding.UTF8.GetString(this.SerializeByteArray<T>());
        }

        public byte[] SerializeByteArray<T>() where T : IGeometrySerializer, new()
        {
            using (var stream = new MemoryStream())
            {
                new T().Serialize(this, stream);
                return stream.ToArray();
            }
        }
    }
}
