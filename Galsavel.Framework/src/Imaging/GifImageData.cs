/*
 * Keeps a frame's compressed pixel data undecoded: the LZW minimum code size byte and the raw data
 * sub-blocks. Write reproduces them in order and ends them with a zero terminator.
 */
using System.Collections.Generic;
using System.IO;

namespace Galsavel.Framework.Imaging
{
    public class GifImageData
    {
        byte codeSize;
        List<byte[]> blocks;

        public GifImageData(BinaryReader reader)
        {
            blocks = new List<byte[]>();

            codeSize = reader.ReadByte();
            byte blockSize = reader.ReadByte();
               
            // A zero length ends the chain. Each block was read using a one-byte length, so its
            // length fits the byte cast in Write.
            while(blockSize != 0)
            {
                blocks.Add(reader.ReadBytes(blockSize));

                blockSize = reader.ReadByte();
            }
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(codeSize);

            foreach (var block in blocks)
            {
                writer.Write((byte)block.Length);
                writer.Write(block);
            }
            writer.Write((byte)0x0);
        }
    }
}
