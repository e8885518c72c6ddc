/*
 * Adds two IDataRecord helpers: a column-name lookup that ignores case, and a reader that pulls a
 * whole binary field into one array.
 */
using System;
using System.Text;
using System.Data;

namespace Quavono.Framework
{
    public static class DataRecordExtensions
    {
        public static bool HasColumn(this IDataRecord record, string columnName)
        {
            for (int i = 0; i < record.FieldCount; i++)
            {
                if (record.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public static byte[] GetBytes(this IDataRecord record, int index)
        {            
            // With a null buffer, IDataRecord.GetBytes returns the field's total length instead of
            // copying.
            long length = record.GetBytes(index, 0, null, 0, 0);

            byte[] result = new byte[length];

            long pos = 0;
            // Each GetBytes call may copy fewer bytes than asked, so this repeats from the
            // advanced offset until the whole field is read; a zero-length field yields an empty
            // array.
            while (pos < length)
            {
                pos += record.GetBytes(index, pos, result, (int)pos, (int)(length - pos));
            }     

            return result;
        }

    }
}
