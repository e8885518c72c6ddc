/*
 * Consumes a plain text extension so parsing can move past it; its contents are dropped, and Write
 * throws.
 */
using System;
using System.IO;

namespace Galsavel.Framework.Imaging
{
    public class GifPlainTextExtension : GifExtension
    {
        public GifPlainTextExtension()
            : base(GifExtensionType.PlainText){
        
        }

        public GifPlainTextExtension(BinaryReader reader)
            :this()
        {
            byte blockSize;
            
            // First comes a sized header block, 12 bytes in well-formed files; its length byte
            // decides how much is skipped.
            blockSize = reader.ReadByte();

            reader.ReadBytes(blockSize);

            // Then come the length-prefixed text sub-blocks, skipped until a zero length.
            byte nextBlockSize = reader.ReadByte();
            while(nextBlockSize != 0)
            {
                reader.ReadBytes(nextBlockSize);
                nextBlockSize = reader.ReadByte();
            }
        }

        public override void Write(System.IO.BinaryWriter writer)
        {
            throw new NotImplementedException("Plain text extensions are not supported.");
        }
    }
}
