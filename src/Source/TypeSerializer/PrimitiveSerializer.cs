/*
 * Passes primitive values and strings straight to the context for saving and takes the next loaded
 * value as the instance; members are virtual so subclasses can change them.
 */
using System;

namespace SaveIt.TypeSerializer
{
    /// <summary>
    /// Performs serialization of all primitive types (incl. string)
    /// </summary>
    public class PrimitiveSerializer : ITypeSerializer
    {
        public virtual bool IsUsable(Type type)
        {
            return type == typeof(string) || type.IsPrimitive;
        }

        public virtual void Serialize(object what, SaveContext context)
        {
            context.Save(what);
        }

        public virtual void Deserialize(Type type, LoadContext context)
        {
            context.CurrentInstance = context.Load();
        }
    }
}
