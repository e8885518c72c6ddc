using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Quavono.Framework
{
    /// <summary>
    /// A parsed JSON object whose members are read dynamically; nested objects come back as
    /// DynamicJsonObject and arrays as object[] of the same.
    /// </summary>
    public class DynamicJsonObject : DynamicObject
    {
        private IDictionary<string, object> FDictionary;

        public DynamicJsonObject(IDictionary<string, object> dictionary)
        {
            FDictionary = dictionary;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (!FDictionary.TryGetValue(binder.Name, out result))
                return false;
            result = Wrap(result);
            return true;
        }

        private static object Wrap(object value)
        {
            IDictionary<string, object> dictionary = value as IDictionary<string, object>;
            if (dictionary != null)
                return new DynamicJsonObject(dictionary);
            if (value is IList && !(value is string))
                return ((IList)value).Cast<object>().Select(Wrap).ToArray();
            return value;
        }
    }
}
