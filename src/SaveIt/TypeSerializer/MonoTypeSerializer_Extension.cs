using System;

namespace SaveIt.TypeSerializer
{
    public class MonoTypeSerializer : ITypeSerializer
    {
        /// <summary>
        ///     Checks if this Serializer is suitable for the given type.
        /// </summary>
        /// <param name="type"> The type that we need to check. </param>
        /// <returns>
        ///     <c>true</c>
        ///     if this Serializer is suitable, otherwise <c>false.</c>
        /// </returns>
        public virtual bool IsUsable ( System.Type type )
        {
            return type == typeof( System.Type );
        }

        /// <summary>
        ///     Serializes a type.
        /// </summary>
        /// <param name="what">Type to save.</param>
        /// <param name="context">Context, which stores all save data.</param>
        public virtual void Serialize ( object what, SaveContext context )
        {
            context.Save(  ( ( System.Type )what ).GetSaveItTypeName( ) );
        }

        /// <summary>
        ///     Deserializes a type.
        /// </summary>
        /// <param name="type">Type of object to create and initialize with deserialized data.</param>
        /// <param name="context">Context, which stores all save data.</param>
        public virtual void Deserialize ( System.Type type, LoadContext context )
        {
            string loadType = context.Load< string>( );
            context.CurrentInstance = System.Type.GetType( loadType );
        }
    }
}
