/*
 * Reads and writes a binary save table: V1Dot0 writes an object count, then each object's id, type
 * name and properties, and Helper encodes the property values. Helper.WriteValue and ReadValue
 * mirror each other, so each type must be written and read with the same fields in the same order.
 * Arrays carry their element type name, rank and dimension lengths ahead of the elements, and
 * enums are stored as their name string. Single values carry no type tag, so the reader must learn
 * each value's type from the property's stored type name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SaveIt.TableSerializer.BinaryTableSerializerVersions
{
    class Helper
    {
        /// <summary>
        /// These six Unity structs are the same ones that WriteValue and ReadValue encode field by
        /// field, rather than through a BinaryWriter overload.
        /// </summary>
        public static Type[ ] AllowedStructs =
        {
            typeof( Vector2 ),
            typeof( Vector3 ),
            typeof( Vector4 ),
            typeof( Quaternion ),
            typeof( Color ),
            typeof( Color32 )
        };

        /// <summary>
        /// Layout is the element type name, the rank, one Int32 length per dimension, then every
        /// element through WriteValue. For a 2x3 int array that is the name, 2, 2, 3 and six Int32
        /// values. An element that is itself an array gets its own nested header.
        /// </summary>
        public static void WriteArray ( Array array, BinaryWriter writer )
        {
            writer.Write( array.GetType( ).GetElementType( ).GetSaveItTypeName( ) );
            writer.Write( array.Rank );

            for ( int i = 0; i < array.Rank; i++ )
                writer.Write( array.GetLength( i ) );

            // ReadArray reads the values in this same sequence and rebuilds the shape with
            // Dimensionalize, so this element order is what puts each element back at its index.
            List< object> flattenedArray = array.Flatten( );
            foreach ( object element in flattenedArray )
                WriteValue( element, writer );
        }

        /// <summary>
        /// Dispatch is on the runtime type, and no type tag is written, so the reader must be
        /// handed that same type to consume the right bytes.
        /// </summary>
        public static void WriteValue ( object value, BinaryWriter writer )
        {
            Type valueType = value.GetType( );

            // Array?
            if ( valueType.IsArray )
            {
                WriteArray( ( Array )value, writer );
                return;
            }

            // The enum becomes its name string and then falls through to the reflection branch,
            // which picks Write(string). ReadValue reverses this with Enum.Parse, which throws for
            // a saved name the enum no longer has.
            if ( valueType.IsEnum )
            {
                valueType = typeof( string );
                value = value.ToString( );
            }

            // Vector2?
            if ( valueType == typeof( Vector2 ) )
            {
                Vector2 v = ( Vector2 )value;
                writer.Write( v.x );
                writer.Write( v.y );
            }

            // Vector3?
            else if ( valueType == typeof( Vector3 ) )
            {
                Vector3 v = ( Vector3 )value;
                writer.Write( v.x );
                writer.Write( v.y );
                writer.Write( v.z );
            }

            // Vector4?
            else if ( valueType == typeof( Vector4 ) )
            {
                Vector4 v = ( Vector4 )value;
                writer.Write( v.x );
                writer.Write( v.y );
                writer.Write( v.z );
                writer.Write( v.w );
            }

            // Quaternion?
            else if ( valueType == typeof( Quaternion ) )
            {
                Quaternion q = ( Quaternion )value;
                writer.Write( q.x );
                writer.Write( q.y );
                writer.Write( q.z );
                writer.Write( q.w );
            }

            // Color?
            else if ( valueType == typeof( Color ) )
            {
                Color v = ( Color )value;
                writer.Write( v.r );
                writer.Write( v.g );
                writer.Write( v.b );
                writer.Write( v.a );
            }

            // Color32 ?
            else if ( valueType == typeof( Color32 ) )
            {
                // Color32 channels are bytes, so four bytes are written here, unlike Color's four
                // floats.
                Color32 v = ( Color32 )value;
                writer.Write( v.r );
                writer.Write( v.g );
                writer.Write( v.b );
                writer.Write( v.a );
            }

            else
            {
                try
                {
                    // Finds the Write overload whose single parameter is exactly the value's type,
                    // e.g. an int reaches Write(Int32). A type with no such overload gets a null
                    // MethodInfo, so Invoke throws; the catch logs the value and type and rethrows
                    // the same exception.
                    System.Reflection.MethodInfo writeMethod = writer.GetType( ).GetMethod( "Write", new Type[ ] { valueType } );
                    writeMethod.Invoke( writer, new object[ ] { value } );
                }
                catch
                {
                    UnityEngine.Debug.LogError( value.ToString( ) + " (" + valueType + ")" );
                    throw;
                }
            }
        }

        /// <summary>
        /// The element type comes from the stream, not from the caller, and must resolve through
        /// Type.GetType. length is the product of the dimensions, e.g. 2 and 3 give 6 reads; a zero
        /// dimension gives no reads and an empty array.
        /// </summary>
        public static Array ReadArray ( BinaryReader reader )
        {
            string elementTypeName = reader.ReadString( );
            Type elementType = Type.GetType( elementTypeName );
            int rank = reader.ReadInt32( );
            var dimensions = new List< int>( );
            int length = 1;
            for ( int i = 0; i < rank; i++ )
            {
                int dimensionLength = reader.ReadInt32( );
                length *= dimensionLength;
                dimensions.Add( dimensionLength );
            }
            Array array = Array.CreateInstance( elementType, dimensions.ToArray( ) );

            var values = new List< object>( );
            for ( int i = 0; i < length; i++ )
            {
                object value = ReadValue( reader, elementType );
                values.Add( value );
            }
            int index = 0;
            values.ToArray( ).Dimensionalize( array, 0, ref index );
            return array;
        }

        public static object ReadValue ( BinaryReader reader, Type type )
        {
            // Array?
            if ( type.IsArray )
            {
                // The passed type only selects this branch; ReadArray takes the element type from
                // the stream header.
                return ReadArray( reader );
            }

            // Bool?
            if ( type == typeof( bool ) )
            {
                return reader.ReadBoolean( );
            }

            // Byte?
            if ( type == typeof( byte ) )
            {
                return reader.ReadByte( );
            }

            // Char?
            if ( type == typeof( char ) )
            {
                return reader.ReadChar( );
            }

            // Decimal?
            if ( type == typeof( decimal ) )
            {
                return reader.ReadDecimal( );
            }

            // Double?
            if ( type == typeof( double ) )
            {
                return reader.ReadDouble( );
            }

            // short?
            if ( type == typeof( short ) )
            {
                return reader.ReadInt16( );
            }

            // int?
            if ( type == typeof( int ) )
            {
                return reader.ReadInt32( );
            }

            // long?
            if ( type == typeof( long ) )
            {
                return reader.ReadInt64( );
            }

            // sbyte?
            if ( type == typeof( sbyte ) )
            {
                return reader.ReadSByte( );
            }

            // float?
            if ( type == typeof( float ) )
            {
                return reader.ReadSingle( );
            }

            // string?
            if ( type == typeof( string ) )
            {
                return reader.ReadString( );
            }

            // ushort?
            if ( type == typeof( ushort ) )
            {
                return reader.ReadUInt16( );
            }

            // uint?
            if ( type == typeof( uint ) )
            {
                return reader.ReadUInt32( );
            }

            // ulong?
            if ( type == typeof( ulong ) )
            {
                return reader.ReadUInt64( );
            }

            // Enum?
            if ( type.IsEnum )
            {
                string s = reader.ReadString( );
                return Enum.Parse( type, s );
            }

            // Vector2?
            if ( type == typeof( Vector2 ) )
            {
                float x = reader.ReadSingle( );
                float y = reader.ReadSingle( );

                return new Vector2( x, y );
            }

            // Vector3?
            if ( type == typeof( Vector3 ) )
            {
                float x = reader.ReadSingle( );
                float y = reader.ReadSingle( );
                float z = reader.ReadSingle( );

                return new Vector3( x, y, z );
            }

            // Vector4?
            if ( type == typeof( Vector4 ) )
            {
                float x = reader.ReadSingle( );
                float y = reader.ReadSingle( );
                float z = reader.ReadSingle( );
                float w = reader.ReadSingle( );

                return new Vector4( x, y, z, w );
            }

            // Quaternion?
            if ( type == typeof( Quaternion ) )
            {
                float x = reader.ReadSingle( );
                float y = reader.ReadSingle( );
                float z = reader.ReadSingle( );
                float w = reader.ReadSingle( );

                return new Quaternion( x, y, z, w );
            }

            // Color?
            if ( type == typeof( Color ) )
            {
                float r = reader.ReadSingle( );
                float g = reader.ReadSingle( );
                float b = reader.ReadSingle( );
                float a = reader.ReadSingle( );

                return new Color( r, g, b, a );
            }

            // Color32?
            if ( type == typeof( Color32 ) )
            {
                byte r = reader.ReadByte( );
                byte g = reader.ReadByte( );
                byte b = reader.ReadByte( );
                byte a = reader.ReadByte( );

                return new Color32( r, g, b, a );
            }

            throw new SaveItInvalidDataException( "Unknown type '" + type.GetSaveItTypeName( ) + "'." );
        }
    }

    /// <summary>
    /// Format 1.0: the objects of the table, each with its id, type name and properties.
    /// </summary>
    class V1Dot0
    {
        /// <summary>
        /// The count comes first so that Deserialize knows how many objects follow; an empty table
        /// is just a zero.
        /// </summary>
        public static void Serialize ( BinaryWriter writer, SerializableTable table )
        {
            writer.Write( table.Objects.Count );
            foreach ( SerializableObject obj in table.Objects )
                SerializeObject( writer, obj );
        }

        public static SerializableTable Deserialize ( BinaryReader reader )
        {
            var table = new SerializableTable( );
            int count = reader.ReadInt32( );
            for ( int i = 0; i < count; i++ )
                table.Objects.Add( DeserializeObject( reader ) );

            return table;
        }

        /// <summary>
        /// Each property is its name and a kind byte: 2 is followed by the Int32 reference id, 1 by
        /// the type name and the encoded value, and 0 by nothing. Reference is tested first, so a
        /// property with both set keeps only the reference.
        /// </summary>
        public static void SerializeObject ( BinaryWriter writer, SerializableObject obj )
        {
            writer.Write( obj.Id );
            writer.Write( obj.TypeName );
            writer.Write( obj.Properties.Count );

            foreach ( Property property in obj.Properties )
            {
                writer.Write( property.Name );

                if ( property.Reference != null )
                {
                    writer.Write( ( byte )2 );
                    writer.Write( property.Reference.Value );
                }
                else if ( property.Value != null )
                {
                    writer.Write( ( byte )1 );
                    // DeserializeObject passes this name to Type.GetType to choose the ReadValue
                    // branch, so it has to match the value's runtime type for the bytes to line
                    // up.
                    writer.Write( property.TypeName );
                    Helper.WriteValue( property.Value, writer );
                }
                else
                    writer.Write( ( byte )0 );
            }
        }

        public static SerializableObject DeserializeObject ( BinaryReader reader )
        {
            // C# evaluates arguments left to right, so the id is read before the type name,
            // matching SerializeObject.
            var obj = new SerializableObject( reader.ReadInt32( ), reader.ReadString( ) );
            int count = reader.ReadInt32( );

            for ( int i = 0; i < count; i++ )
            {
                var property = new Property { Name = reader.ReadString( ) };
                // A kind of 0, or any value other than 1 or 2, adds the property with neither
                // Reference nor Value set.
                byte kind = reader.ReadByte( );

                if ( kind == 2 )
                    property.Reference = reader.ReadInt32( );
                else if ( kind == 1 )
                {
                    property.TypeName = reader.ReadString( );
                    property.Value = Helper.ReadValue( reader, Type.GetType( property.TypeName ) );
                }

                obj.Properties.Add( property );
            }

            return obj;
        }
    }
}
