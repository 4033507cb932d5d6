using System;

namespace SaveIt
{
    public static class TypeExtensions
    {
        /// <summary>
        /// A type name that Type.GetType resolves again.
        /// </summary>
        public static string GetSaveItTypeName( this Type type )
        {
            return type.FullName + ", " + type.Assembly.GetName( ).Name;
        }
    }
}
