using System;
using System.Collections.Generic;

namespace SaveIt
{
    public static class ArrayHelper
    {
        /// <summary>
        /// Lists the elements of an array of any rank in row-major order.
        /// </summary>
        public static List< object> FlattenMulti( Array array, List< object> result )
        {
            result = result ?? new List< object>( );
            foreach ( object element in array )
                result.Add( element );

            return result;
        }

        /// <summary>
        /// Fills an array of any rank with flattened values, starting at values[index].
        /// </summary>
        public static void Dimensionalize( this object[ ] values, Array array, int dimension, ref int index )
        {
            Dimensionalize( values, array, dimension, new int[ array.Rank ], ref index );
        }

        private static void Dimensionalize( object[ ] values, Array array, int dimension, int[ ] indices, ref int index )
        {
            for ( indices[ dimension ] = 0; indices[ dimension ] < array.GetLength( dimension ); indices[ dimension ]++ )
            {
                if ( dimension + 1 < array.Rank )
                    Dimensionalize( values, array, dimension + 1, indices, ref index );
                else
                    array.SetValue( values[ index++ ], indices );
            }
        }

        public static List< object> Flatten( this Array array )
        {
            return FlattenMulti( array, null );
        }
    }
}
