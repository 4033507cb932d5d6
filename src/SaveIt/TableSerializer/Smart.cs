/*
 * Picks a concrete table serializer from the given name and forwards Password, UseCompression,
 * Serialize, Deserialize and Exists to it unchanged. A name starting with "http:" or "https:"
 * selects Web. Otherwise a web-player build selects PlayerPrefs, and any other case selects File.
 * Web and PlayerPrefs have compression switched on, while File keeps its default.
 */
using System.IO;
using UnityEngine;

namespace SaveIt.TableSerializer
{
    public class Smart : ITableSerializer
    {
        private string name;
        private BinaryTableSerializer tableSerializer;

        public Smart ( string name )
        {
            this.name = name;

            if ( name.ToLower( ).StartsWith( "http:" ) || name.ToLower( ).StartsWith( "https:" ) )
            {
                // Auto Select: Web.
                tableSerializer = new Web( name );
                tableSerializer.UseCompression = true;
            }
            else if ( Application.isWebPlayer )
            {
                // Auto Select: PlayerPrefs.
                tableSerializer = new PlayerPrefs( Path.GetFileName( name ) );
                // Only the file-name part becomes the PlayerPrefs key, so "saves/slot1.saveIt" is
                // stored under "slot1.saveIt".
                tableSerializer.UseCompression = true;
            }
            else
            {
                // Auto Select: File.
                tableSerializer = new File( name );
            }
        }

        /// <summary>
        /// Settings pass straight through to the chosen serializer, so they apply to whichever
        /// backend the constructor picked.
        /// </summary>
        public string Password
        {
            get
            {
                return tableSerializer.Password;
            }
            set
            {
                tableSerializer.Password = value;
            }
        }

        public bool UseCompression
        {
            get
            {
                return tableSerializer.UseCompression;
            }
            set
            {
                tableSerializer.UseCompression = value;
            }
        }

        public SerializableTable Deserialize ( )
        {
            return tableSerializer.Deserialize( );
        }

        public void Serialize ( SerializableTable table )
        {
            tableSerializer.Serialize( table );
        }

        public bool Exists
        {
            get
            {
                return tableSerializer.Exists;
            }
        }
    }
}
