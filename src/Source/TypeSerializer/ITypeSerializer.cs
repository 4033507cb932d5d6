using System;

namespace SaveIt
{
    /// <summary>
    /// Saves and loads the instances of the types it is usable for.
    /// </summary>
    public interface ITypeSerializer
    {
        bool IsUsable( Type type );

        void Serialize( object what, SaveContext context );

        void Deserialize( Type type, LoadContext context );
    }
}
