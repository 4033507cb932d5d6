using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace SaveIt.TableSerializer
{
    public class Web : BinaryTableSerializer
    {
        private string url;
        private WWW www;

        public Web ( string url )
        {
            this.url = url;
        }

        public Web ( WWW www )
        {
            this.www = www;
            this.url = www.url;
        }

        public override void Serialize ( SerializableTable table )
        {
            // Create a memory stream.
            MemoryStream stream = new MemoryStream( );

            // Serialize the data to that memory stream.
            SerializeStream( table, stream );

            // Post it to the url.
            Send( new WWW( url, stream.ToArray( ) ) );
        }

        public override SerializableTable Deserialize ( )
        {
            // Use what the given request downloaded, otherwise fetch the url.
            return DeserializeStream( new MemoryStream( Send( www ?? new WWW( url ) ) ) );
        }

        public override bool Exists
        {
            get
            {
                try
                {
                    return Send( new WWW( url ) ).Length != 0;
                }
                catch ( SaveItInvalidOperationException )
                {
                    return false;
                }
            }
        }

        // Waits until the request is done and returns its bytes; throws if it failed.
        private static byte[ ] Send ( WWW request )
        {
            while ( !request.isDone )
                Thread.Sleep( 10 );

            if ( !string.IsNullOrEmpty( request.error ) )
                throw new SaveItInvalidOperationException( "Web request to " + request.url + " failed: " + request.error );

            return request.bytes;
        }
    }
}
