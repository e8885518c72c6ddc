using System;

namespace Quavono.Framework
{
    /// <summary>
    /// A value kept as its string form (written with the given format provider), as
    /// ObjectExtensions.To&lt;CastableString&gt; makes it.
    /// </summary>
    public class CastableString
    {
        private string FValue;

        public CastableString(object value, IFormatProvider provider)
        {
            FValue = Convert.ToString(value, provider);
        }

        public override string ToString()
        {
            return FValue;
        }
    }
}
