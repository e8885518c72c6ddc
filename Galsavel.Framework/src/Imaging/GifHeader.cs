/*
 * Holds the six-byte GIF signature and version, by default the bytes of GIF89a, and copies them
 * between stream and writer.
 */
using System.IO;
using Galsavel.Framework.Text;
using System;

namespace Galsavel.Framework.Imaging
{
    public class GifHeader
    {
        const int maxVersionLen = 6;
        byte[] version = Galsavel.Framework.Text.StringByteArray.ToByteArray(Galsavel.Framework.Imaging.GifVersion.GIF89a.ToString());

        public GifHeader()
        {
        }

        /// <summary>
        /// Reads exactly six bytes, which is the opening of every GIF stream.
        /// </summary>
        public GifHeader(BinaryReader reader)
        {
            version = reader.ReadBytes(maxVersionLen);
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(version);
        }

        public string Version
        {
            get
            {
                return Galsavel.Framework.Text.StringByteArray.ToText(version);
            }
            set
            {
				// Longer values are refused because the header field is six bytes; Write emits the
				// stored bytes as they are.
				if (value.Length > maxVersionLen)
				{
					throw new FormatException(string.Format("Version must be {0} characters or less.", maxVersionLen));
				}
                version = Galsavel.Framework.Text.StringByteArray.ToByteArray(value);
            }
        }
    }
}
