using System;
using System.IO;

namespace SaveIt.TableSerializer
{
    public class File : BinaryTableSerializer
    {
        private string name;

        public File ( string name )
        {
            this.name = name;

            // Add file extension if necessary.
            if ( !this.name.Contains( "." ) )
                this.name += ".saveIt";
        }

        public override void Serialize ( SerializableTable table )
        {
            // Create a memory stream.
            MemoryStream stream = new MemoryStream( );

            // Serialize the data to that memory stream.
            SerializeStream( table, stream );

            // Write it to a file.
            using ( FileStream file = new FileStream( name, FileMode.Create ) )
                file.Write( stream.GetBuffer( ), 0, ( int )stream.Position );
        }

        public override SerializableTable Deserialize ( )
        {
            // Create a memory stream.
            MemoryStream stream = new MemoryStream( );

            // Open the file.
            using ( FileStream file = new FileStream( name, FileMode.Open ) )
            {
                // Save data into a stream.
                stream.SetLength( file.Length );
                file.Read( stream.GetBuffer( ), 0, ( int )file.Length );
            }

            return DeserializeStream( stream );
        }

        public override bool Exists
        {
            get
            {
                return System.IO.File.Exists( name );
            }
        }
    }
}
