/*
 * Bit flags for access. ReadWrite sets both the Read and Write bits.
 */
using System;

namespace Quavono.Framework
{
    [Flags]
    public enum ClientMode
    {
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write
    }
}
