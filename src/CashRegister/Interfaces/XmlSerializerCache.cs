using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Ixledex.CashRegister.Interfaces
{
    /// <summary>
    /// XmlSerializer builds an assembly for every instance made with extra types, so one instance
    /// is kept for each type and set of extra types.
    /// </summary>
    public static class XmlSerializerCache
    {
        private static readonly Dictionary<string, XmlSerializer> Serializers = new Dictionary<string, XmlSerializer>();

        public static XmlSerializer GetSerializer(Type type, Type[] extraTypes)
        {
            var key = string.Join("|", new[] { type }.Concat(extraTypes).Select(t => t.AssemblyQualifiedName));
            lock (Serializers)
            {
                XmlSerializer serializer;
                if (!Serializers.TryGetValue(key, out serializer))
                {
                    serializer = new XmlSerializer(type, extraTypes);
                    Serializers.Add(key, serializer);
                }
                return serializer;
            }
        }
    }
}
