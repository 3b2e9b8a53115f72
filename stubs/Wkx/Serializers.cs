// Stand-in for the Wkx library (not served here): EWKB and WKT serializers, handed on to NetTopologySuite.
using System.IO;
using System.Text;
using NetTopologySuite.IO;

namespace Wkx
{
    /// <summary>
    /// Geometry.Deserialize(string) and SerializeString() pass the text as UTF-8 bytes, so they
    /// only make sense for text formats (WKT).
    /// </summary>
    public interface IGeometrySerializer
    {
        Geometry Deserialize(Stream stream);

        void Serialize(Geometry geometry, Stream stream);
    }

    /// <summary>
    /// PostGIS style EWKB: little endian, Z/M/SRID flags (0x80000000, 0x40000000, 0x20000000) in the
    /// type word, SRID written when set (and not 0). Reading also takes ISO WKB.
    /// </summary>
    public class EwkbSerializer : IGeometrySerializer
    {
        public Geometry Deserialize(Stream stream)
        {
            var reader = new WKBReader { HandleSRID = true };
            return NtsConverter.FromNts(reader.Read(stream));
        }

        public void Serialize(Geometry geometry, Stream stream)
        {
            // PostGisWriter rather than WKBWriter: WKBWriter adds the ISO type offsets (1000, 2000,
            // 3000) on top of the EWKB flags, which is not the PostGIS form.
            Dimension dimension = geometry.Dimension;
            var writer = new PostGisWriter(ByteOrder.LittleEndian) { HandleOrdinates = NtsConverter.OrdinatesOf(dimension) };
            writer.Write(NtsConverter.ToNts(geometry, dimension), stream);
        }
    }

    /// <summary>
    /// Text like "LINESTRING ZM(1 2 3 4, 5 6 7 8)". WKT carries no SRID.
    /// </summary>
    public class WktSerializer : IGeometrySerializer
    {
        public Geometry Deserialize(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
            {
                return NtsConverter.FromNts(new WKTReader().Read(reader));
            }
        }

        public void Serialize(Geometry geometry, Stream stream)
        {
            Dimension dimension = geometry.Dimension;
            var writer = new WKTWriter { OutputOrdinates = NtsConverter.OrdinatesOf(dimension) };
            byte[] bytes = Encoding.UTF8.GetBytes(writer.Write(NtsConverter.ToNts(geometry, dimension)));
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
