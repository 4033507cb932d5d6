/*
 * Saves a collection as its count followed by each element, all unnamed. On load it reuses or
 * creates the instance and reads the count. It requests each element through the callback Load, so
 * a deferred component can arrive later, and it calls Add for all of them in saved order once the
 * last one has arrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SaveIt.TypeSerializer
{
    /// <summary>
    /// Serializes lists, dictionaries and the other collections that can be filled with Add.
    /// </summary>
    public class EnumerableSerializer : ITypeSerializer
    {
        public bool IsUsable( Type type )
        {
            // Arrays are excluded even though they implement IList, because their Add cannot grow
            // them.
            return !type.IsArray && GetAddMethod( type ) != null;
        }

        public void Serialize( object what, SaveContext context )
        {
            List< object> elements = ( ( IEnumerable )what ).Cast< object>( ).ToList( );

            context.Save( elements.Count );
            foreach ( object element in elements )
                context.Save( element );
        }

        public void Deserialize( Type type, LoadContext context )
        {
            // An instance passed in through LoadToInstance is filled; otherwise the type's
            // parameterless constructor makes one.
            object instance = context.CurrentInstance ?? Activator.CreateInstance( type );
            context.CurrentInstance = instance;

            MethodInfo add = GetAddMethod( type );
            int count = context.Load< int>( );
            object[ ] elements = new object[ count ];
            int loadCount = 0;

            // Add the elements in order once all of them are loaded.
            for ( int i = 0; i < count; i++ )
            {
                // The index is copied so that each callback fills its own slot, not the last value
                // of i.
                int index = i;
                context.Load( ( result ) =>
                {
                    elements[ index ] = result;

                    // With a count of 0 nothing is added; if any element never arrives, no element
                    // is added at all.
                    if ( ++loadCount == count )
                        foreach ( object element in elements )
                            add.Invoke( instance, new[ ] { element } );
                } );
            }
        }

        private static MethodInfo GetAddMethod( Type type )
        {
            // The first ICollection<> found is used; for Dictionary<K, V> it is
            // ICollection<KeyValuePair<K, V>>, so the elements are pairs.
            Type collection = type.GetInterfaces( ).FirstOrDefault(
                i => i.IsGenericType && i.GetGenericTypeDefinition( ) == typeof( ICollection<> ) );

            if ( collection != null )
                return collection.GetMethod( "Add" );

            return typeof( IList ).IsAssignableFrom( type ) ? typeof( IList ).GetMethod( "Add" ) : null;
        }
    }
}
