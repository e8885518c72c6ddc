/*
 * Consumes a comment extension so parsing can move past it; the text is discarded, and Write
 * throws.
 */
using System;
using System.IO;

namespace Galsavel.Framework.Imaging
{
    public class GifCommentExtension: GifExtension
    {
        public GifCommentExtension()
            : base(GifExtensionType.Comment)
        {

        }

        public GifCommentExtension(BinaryReader reader)
            :this()
        {
            // Comment data is a chain of length-prefixed sub-blocks ending in a zero length, and
            // each one is read and dropped. For example, lengths 5 then 0 consume 7 bytes.
            byte blockSize;

            blockSize = reader.ReadByte();
            while (blockSize != 0)
            {
                reader.ReadBytes(blockSize);
                blockSize = reader.ReadByte();
            }
        }

        public override void Write(System.IO.BinaryWriter writer)
        {
            throw new NotImplementedException("Comment extensions are not supported.");
        }
    }
}
