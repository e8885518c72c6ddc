/*
 * Turns JSON text into dynamic values by registering itself with JavaScriptSerializer as the
 * converter for object, so a JSON object deserialized as object comes back as a DynamicJsonObject
 * built from its name-value dictionary.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Dynamic;

namespace Quavono.Framework
{
    public class DynamicJson : JavaScriptConverter
    {
        public override object Deserialize(IDictionary<String, Object> dictionary, Type type,
               JavaScriptSerializer serializer)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            // Any target type other than object yields null.
            if (type == typeof(object))
            {
                return new DynamicJsonObject(dictionary);
            }

            return null;
        }




        /// <summary>
        /// Builds a new serializer with this converter on every call and asks for object, which
        /// routes a JSON object through Deserialize above.
        /// </summary>
        public static dynamic Parse(string json)
        {
            JavaScriptSerializer serial = new JavaScriptSerializer();
            serial.RegisterConverters(new[] { new DynamicJson() });

            return serial.Deserialize(json, typeof(object));
        }

        public override IDictionary<String, Object> Serialize(
           Object obj, JavaScriptSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<Type>(
                   new List<Type>(new[] { typeof(object) }));
            }
        }

    }
}
