/*
 * Base for GIF extension blocks. It stores the type and size bytes and writes the shared header of
 * introducer 0x21, type and size, after which each subclass writes its own body. Subclass reader
 * constructors start after the introducer and type, which the caller has already read.
 */
using System.IO;

namespace Galsavel.Framework.Imaging
{
    public abstract class GifExtension
    {
        public const byte Introducer = 0x21;

        protected byte extensionType;
        protected byte size;
        protected byte terminator;

        public GifExtension(GifExtensionType type)
        {
            extensionType = (byte)type;
        }

        public virtual void Write(BinaryWriter writer)
        {
            writer.Write(Introducer);
            writer.Write(extensionType);
            writer.Write(size);
        }

        public GifExtensionType ExtensionType
        {
            get
            {
                return (GifExtensionType)extensionType;
            }
        }

        public byte Size
        {
            get
            {
                return this.size;
            }
        }
    }
}
