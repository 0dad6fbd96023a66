using System;
using System.Linq;

namespace e
{
    public static partial class eO
    {
        /// <summary>A deep copy, made through the type's protobuf contract.</summary>
        public static T a<T>(T source)
        {
            return ProtoBuf.Serializer.DeepClone(source);
        }

        /// <summary>
        /// The first concrete subclass of baseType among the candidates; with none, baseType itself
        /// when allowBase is set, else null.
        /// </summary>
        public static Type A(Type baseType, Type[] candidates, bool allowBase)
        {
            return candidates.FirstOrDefault(t => t != baseType && !t.IsAbstract && baseType.IsAssignableFrom(t)) ?? (allowBase ? baseType : null);
        }
    }
}
