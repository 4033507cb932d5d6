using System;
using System.IO;
using SaveIt.TableSerializer.BinaryTableSerializerVersions;

namespace SaveIt.SingleFileVFS
{
    /// <summary>
    /// Stores each object of the table as its own record of a VirtualFileSystem, so that objects can be saved and loaded one by one.
    /// </summary>
    public class VFSTableSerializer : ITableSerializer
    {
        /// <summary>
        /// Threshold used by Serialize: records this large in bytes are deflated.
        /// </summary>
        const uint SerializeCompressThreshold = 4 << 10;

        readonly string fileName;

        public VirtualFileSystem SingleFileVFS { get; }

        /// <summary>
        /// Not used: the VFS has no password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Not used: the VFS compresses records one by one.
        /// </summary>
        public bool UseCompression { get; set; }

        public bool Exists
        {
            get { return File.Exists( fileName ); }
        }

        public VFSTableSerializer( string fileName )
        {
            this.fileName = fileName;
            SingleFileVFS = new VirtualFileSystem( fileName );
        }

        internal void SaveToVFS( TableEntry entry, uint minByteCompressDataThreshold )
        {
            Write( entry.SerializableObject, minByteCompressDataThreshold );
        }

        internal void RemoveFromVFS( TableEntry entry )
        {
            SingleFileVFS.Remove( entry.SerializableObject.Id );
        }

        /// <summary>
        /// Reads and decodes the record of an object.
        /// </summary>
        public SerializableObject LoadFromVFS( int id )
        {
            byte[ ] data = SingleFileVFS.Read( id );
            if ( data == null )
                throw new SaveItInvalidDataException( "The VFS has no object with id " + id + "." );

            return Decode( data );
        }

        /// <summary>
        /// Writes every object of the table as its record, then compacts the file.
        /// </summary>
        public void Serialize( SerializableTable table )
        {
            foreach ( SerializableObject obj in table.Objects )
                Write( obj, SerializeCompressThreshold );

            SingleFileVFS.Defrag( UInt64.MaxValue );
        }

        /// <summary>
        /// Returns a table holding only the root object (id 0); the other objects are read by LoadFromVFS.
        /// </summary>
        public SerializableTable Deserialize( )
        {
            var table = new SerializableTable( );
            byte[ ] data = SingleFileVFS.Read( 0 );
            if ( data != null )
                table.Objects.Add( Decode( data ) );

            return table;
        }

        void Write( SerializableObject obj, uint minByteCompressDataThreshold )
        {
            var data = new MemoryStream( );
            using ( var writer = new BinaryWriter( data ) )
                V1Dot0.SerializeObject( writer, obj );

            byte[ ] bytes = data.ToArray( );
            SingleFileVFS.Write( obj.Id, bytes, bytes.Length >= minByteCompressDataThreshold );
        }

        static SerializableObject Decode( byte[ ] data )
        {
            using ( var reader = new BinaryReader( new MemoryStream( data ) ) )
                return V1Dot0.DeserializeObject( reader );
        }
    }
}
