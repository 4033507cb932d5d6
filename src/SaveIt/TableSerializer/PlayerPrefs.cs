using System;
using System.IO;

namespace SaveIt.TableSerializer
{
    public class PlayerPrefs : BinaryTableSerializer
    {
        private string name;

        public PlayerPrefs ( string name )
        {
            this.name = name;
        }

        public override void Serialize ( SerializableTable table )
        {
            // Create a memory stream.
            MemoryStream stream = new MemoryStream( );

            // Serialize the data to that memory stream.
            SerializeStream( table, stream );

            // PlayerPrefs only holds strings: store the bytes as Base64.
            UnityEngine.PlayerPrefs.SetString( name, Convert.ToBase64String( stream.GetBuffer( ), 0, ( int )stream.Position ) );
        }

        public override SerializableTable Deserialize ( )
        {
            // Decode the stored string into a memory stream.
            MemoryStream stream = new MemoryStream( Convert.FromBase64String( UnityEngine.PlayerPrefs.GetString( name ) ) );

            return DeserializeStream( stream );
        }

        public override bool Exists
        {
            get
            {
                return UnityEngine.PlayerPrefs.HasKey( name );
            }
        }
    }
}
