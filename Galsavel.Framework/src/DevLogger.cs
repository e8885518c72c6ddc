/*
 * Adapts the Logger base to Dev's debug file: every string the base passes to WriteString becomes
 * one timestamped Log line.
 */
using Galsavel.Framework.IO;
using System.IO;

namespace Galsavel.Framework
{
    public class DevLogger : Logger
    {
        public DevLogger()
            : base(new StreamWriter(new MemoryStream()), true, false)
        {
        }


        protected override void WriteString(string str)
        {
            Dev.Log(str);
        }
    }
}
