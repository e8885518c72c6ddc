/*
 * Checks Galsavel's XML helpers. Values written with ToXml under a name are saved through XmlFile
 * and read back by ParseElements, keyed by that name. Collections round-trip through ToXml,
 * FromXml and ToCollection. The attribute readers keep missing attributes apart from present ones.
 * SaveToFile is given a path without an extension, the file is loaded from that path plus .xml,
 * and the root takes the name passed to SaveToFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Galsavel.Framework;
using Galsavel.Framework.Integration;
using Galsavel.Framework.Xml;
using Galsavel.Framework.Xna;
using Xunit;
using XnaRectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Tests.Galsavel
{
    public class XmlTests
    {
        [Fact]
        public void ValuesSavedToAFileParseBackByName()
        {
            string file = Path.Combine(Path.GetTempPath(), "galsavel-xml-" + Guid.NewGuid().ToString("N"));
            // Each ToXml call gets the name used as its key on the way back; the last value gets
            // none. Other is not built by ToXml, but its name attribute still keys it.
            var values = new XElement("Values",
                42.ToXml("int"), 5000000000L.ToXml("long"), 1.5f.ToXml("float"), 2.25.ToXml("double"), true.ToXml("bool"),
                new Vector2(1.5f, -2).ToXml("vector2"), new XnaRectangle(1, 2, 3, 4).ToXml("xna"),
                new System.Drawing.Rectangle(5, 6, 7, 8).ToXml("drawing"), TimeSpan.FromSeconds(90.5).ToXml("time"),
                new Vector2I(3, -4).ToXml("v2i"), new Vector2D(0.5, 1e-3).ToXml("v2d"), new XElement("Other", new XAttribute("name", "other")), 7.ToXml());
            try
            {
                XmlFile.SaveToFile(file, values, "Config");
                XElement root = XmlFile.LoadFromFile(file + ".xml");
                Assert.Equal("Config", root.Name.LocalName);
                Dictionary<string, object> parsed = root.Element("Values").ParseElements();

                Assert.Equal(42, parsed["int"]);
                Assert.Equal(5000000000L, parsed["long"]);
                Assert.Equal(1.5f, parsed["float"]);
                Assert.Equal(2.25, parsed["double"]);
                Assert.Equal(true, parsed["bool"]);
                Assert.Equal(new Vector2(1.5f, -2), parsed["vector2"]);
                // Both rectangle types come back as Rect.
                Assert.Equal((Rect)new XnaRectangle(1, 2, 3, 4), parsed["xna"]);
                Assert.Equal((Rect)new System.Drawing.Rectangle(5, 6, 7, 8), parsed["drawing"]);
                Assert.Equal(TimeSpan.FromSeconds(90.5), parsed["time"]);
                Assert.Equal(new Vector2I(3, -4), parsed["v2i"]);
                Assert.Equal(new Vector2D(0.5, 1e-3), parsed["v2d"]);
                // An element ParseElements does not convert is returned as the XElement itself.
                Assert.Equal("Other", ((XElement)parsed["other"]).Name.LocalName);
                Assert.Equal(7, parsed["Int32"]); // unnamed: by its element's name
            }
            finally
            {
                // Deletes the path with .xml, the one SaveToFile actually wrote.
                File.Delete(file + ".xml");
            }
        }

        [Fact]
        public void LoadOfAMissingFileWarnsAndGivesNull()
        {
            var log = new CaptureLogger();
            var old = Dev.Listener;
            Dev.Listener = log;
            try
            {
                // A missing file yields null and a logged warning rather than an exception.
                Assert.Null(XmlFile.LoadFromFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));
                Assert.True(log.Has("[WARNING] Exception while reading Xml configuration file"));
            }
            finally
            {
                Dev.Listener = old;
            }
        }

        [Fact]
        public void CollectionsRoundTrip()
        {
            var points = new List<Vector2I> { new Vector2I(1, 2), new Vector2I(-3, 4) };
            XElement xml = points.ToXml("points");
            // A list's XML records its element type in valueType and its name in name.
            Assert.Equal("Vector2I", xml.Attribute("valueType").Value);
            Assert.Equal("points", xml.Attribute("name").Value);
            var back = new List<Vector2I>();
            back.FromXml(xml);
            Assert.Equal(points, back);

            var doubles = new List<double>();
            // Unnamed arrays round-trip through ToCollection into an existing list.
            new[] { 0.5, -1e10 }.ToXml().ToCollection(doubles);
            Assert.Equal(new[] { 0.5, -1e10 }, doubles);
            var bools = new List<bool>();
            new[] { true, false }.ToXml().ToCollection(bools);
            Assert.Equal(new[] { true, false }, bools);

            // Vector2D also serves as its own serializer through IXmlSerializable.
            IXmlSerializable<Vector2D> serializer = new Vector2D();
            Assert.Equal(new Vector2D(7, 8), new Vector2D().FromXml(serializer.ToXml(new Vector2D(7, 8))));
            // Without a name argument, ToXml writes no name attribute.
            Assert.Null(new Vector2I(1, 1).ToXml().Attribute("name"));
        }

        [Fact]
        public void AttributeReadersTellMissingFromPresent()
        {
            var ele = XElement.Parse("<E i=\"-7\" l=\"9000000000\" f=\"0.25\" d=\"1e-5\" b=\"True\" x=\"2\" bad=\"x\" />");
            Assert.Equal(-7, ele.AttributeToInt("i"));
            // Overloads without a default return null for a missing attribute; those with a
            // default return the default.
            Assert.Null(ele.AttributeToInt("none"));
            Assert.Equal(9000000000L, ele.AttributeToLong("l", 0));
            Assert.Equal(3L, ele.AttributeToLong("none", 3));
            Assert.Equal(0.25f, ele.AttributeToFloat("f"));
            Assert.Equal(1e-5, ele.AttributeToDouble("d", 0));
            Assert.True(ele.AttributeToBool("b").Value);
            Assert.Equal("x", ele.AttributeToString("bad"));
            Assert.Null(ele.AttributeToString("none"));

            int kept = 11, read = 0;
            // The ref overloads leave the variable unchanged when the attribute is missing and
            // overwrite it when present.
            ele.AttributeToInt("none", ref kept);
            ele.AttributeToInt("i", ref read);
            Assert.Equal(11, kept);
            Assert.Equal(-7, read);
            // A present but unparseable value throws FormatException, unlike a missing one.
            Assert.Throws<FormatException>(() => ele.AttributeToInt("bad"));

            // E has x but no y, so ToVector2 returns null, and the defaulted forms return their
            // defaults.
            Assert.Null(ele.ToVector2());
            Assert.Equal(new Vector2(9, 9), ele.ToVector2(new Vector2(9, 9)));
            Assert.Equal((Rect)new XnaRectangle(1, 1, 1, 1), ele.ToRectangle(new XnaRectangle(1, 1, 1, 1)));
            // Rectangles are read from left, top, width and height attributes.
            Rect rect = XElement.Parse("<R left=\"1\" top=\"2\" width=\"3\" height=\"4\" />").ToRectangle().Value;
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { rect.X, rect.Y, rect.Width, rect.Height });
            Assert.Equal(TimeSpan.FromDays(1), ele.ToTimeSpan(TimeSpan.FromDays(1)));
            // x=2 is read from E, and Y keeps the 5 of the instance because E has no y attribute.
            Assert.Equal(new Vector2I(2, 5), new Vector2I(0, 5).FromXml(ele));
        }
    }
}
