/*
 * Saves a KeyValuePair as [Key] and [Value] and builds the pair again through its two-argument
 * constructor, because the pair's Key and Value are read-only. Both values are loaded at once, not
 * through the deferred callback.
 */
using System;
using System.Collections.Generic;

namespace SaveIt.TypeSerializer
{
    /// <summary>
    /// Serializes KeyValuePair&lt;TKey, TValue&gt;.
    /// </summary>
    public class KeyValuePairSerializer : ITypeSerializer
    {
        public bool IsUsable( Type type )
        {
            return type.IsGenericType && type.GetGenericTypeDefinition( ) == typeof( KeyValuePair<,> );
        }

        public void Serialize( object what, SaveContext context )
        {
            Type type = what.GetType( );

            // Reflection reads Key and Value, because the type arguments are known only at run
            // time.
            context.Save( type.GetProperty( "Key" ).GetValue( what, null ), "[Key]" );
            context.Save( type.GetProperty( "Value" ).GetValue( what, null ), "[Value]" );
        }

        public void Deserialize( Type type, LoadContext context )
        {
            context.CurrentInstance = Activator.CreateInstance( type, context.Load< object>( "[Key]" ), context.Load< object>( "[Value]" ) );
        }
    }
}
