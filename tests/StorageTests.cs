/*
 * Tests for each table-serializer storage backend and the Smart backend picker, run against a
 * local HTTP save server started once per test class. SaveServerFixture starts the server process,
 * and xUnit passes the fixture to StorageTests, whose constructor keeps its Url. The round-trip
 * theory saves a Node through a SaveContext, flushes it, then checks Exists and loads the Node
 * back, using a fresh serializer for each step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SaveIt.TableSerializer;
using Xunit;

namespace SaveIt.Tests
{
    /// <summary>
    /// Runs the stand-in save server (stubs/SaveServer) on a free loopback port.
    /// </summary>
    public class SaveServerFixture : IDisposable
    {
        public readonly string Url;
        private readonly Process server;

        /// <summary>
        /// Starting a listener on port 0 lets the OS pick a free loopback port. The listener is
        /// stopped again so the server process can bind that port.
        /// </summary>
        public SaveServerFixture( )
        {
            TcpListener probe = new TcpListener( IPAddress.Loopback, 0 );
            probe.Start( );
            int port = ( ( IPEndPoint )probe.LocalEndpoint ).Port;
            probe.Stop( );

            server = Process.Start( new ProcessStartInfo( "dotnet", "\"" + Path.Combine( AppContext.BaseDirectory, "SaveServer.dll" ) + "\" " + port )
                { RedirectStandardOutput = true } );
            // Blocks until the server writes its first output line, so tests do not send requests
            // before it is listening.
            server.StandardOutput.ReadLine( );
            Url = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose( )
        {
            // Kill ends the server process when xUnit disposes the fixture after the class's last
            // test.
            server.Kill( );
        }
    }

    public class StorageTests : IClassFixture< SaveServerFixture>
    {
        private readonly string url;

        public StorageTests( SaveServerFixture server )
        {
            url = server.Url;
        }

        [Theory]
        [InlineData( "memory", false, null )]
        [InlineData( "memory", true, null )]
        [InlineData( "memory", false, "secret" )]
        [InlineData( "file", false, null )]
        [InlineData( "file", true, null )]
        [InlineData( "file", false, "secret" )]
        [InlineData( "prefs", false, null )]
        [InlineData( "prefs", true, null )]
        [InlineData( "prefs", false, "secret" )]
        [InlineData( "web", false, null )]
        [InlineData( "web", true, null )]
        [InlineData( "web", false, "secret" )]
        public void StorageRoundTripsATable( string storage, bool compress, string password )
        {
            // A null password concatenates as empty, so names are distinct per case, for example
            // "fileTrue" and "webFalsesecret". File, prefs and web cases therefore never share a
            // key or path.
            string name = storage + compress + password;
            MemoryStream stream = new MemoryStream( );
            // Each call builds a new serializer, so writing, Exists and loading are checked on
            // separate instances. Resetting Position lets each memory reader start at the
            // beginning of the shared stream.
            Func< BinaryTableSerializer> open = ( ) =>
            {
                stream.Position = 0;
                switch ( storage )
                {
                    case "memory": return new Memory( stream ) { UseCompression = compress, Password = password };
                    case "file": return new SaveIt.TableSerializer.File( Path.Combine( Path.GetTempPath( ), name ) ) { UseCompression = compress, Password = password };
                    case "prefs": return new PlayerPrefs( name ) { UseCompression = compress, Password = password };
                    default: return new Web( url + name ) { UseCompression = compress, Password = password };
                }
            };

            SaveContext save = new SaveContext( open( ) );
            save.Save( new Node { Name = name }, "node" );
            // Flush runs before the existence check, because the check only reads the backend
            // after the save has been written.
            save.Flush( );

            Assert.True( open( ).Exists );
            Assert.Equal( name, new LoadContext( open( ) ).Load< Node>( "node" ).Name );
        }

        [Fact]
        public void SmartPicksWebPlayerPrefsOrFile( )
        {
            string path = Path.Combine( Path.GetTempPath( ), "smart" + Guid.NewGuid( ) );
            SerializableTable table = new SerializableTable( );
            table.Objects.Add( new SerializableObject( 0, string.Empty ) );

            Smart web = new Smart( url + "smart" );
            web.Serialize( table );
            Assert.True( web.UseCompression );
            Assert.True( new Web( url + "smart" ).Exists );

            // isWebPlayer is static, so the finally block restores it and later code sees the
            // default again.
            UnityEngine.Application.isWebPlayer = true;
            try
            {
                Smart prefs = new Smart( path );
                prefs.Serialize( table );
                Assert.True( prefs.UseCompression );
                // The prefs key is only the file-name part of the path.
                Assert.True( UnityEngine.PlayerPrefs.HasKey( Path.GetFileName( path ) ) );
            }
            finally
            {
                UnityEngine.Application.isWebPlayer = false;
            }

            Smart file = new Smart( path );
            file.Serialize( table );
            // Outside a web player, a plain path gives an uncompressed file with ".saveIt"
            // appended.
            Assert.False( file.UseCompression );
            Assert.True( System.IO.File.Exists( path + ".saveIt" ) );
        }

        [Fact]
        public void WebReportsTheFailedRequest( )
        {
            Web web = new Web( url + "nothing-here" );

            Assert.False( web.Exists );
            // Deserialize on a missing URL throws SaveItInvalidOperationException, and its message
            // includes the HTTP 404 status.
            Assert.Contains( "404", Assert.Throws< SaveItInvalidOperationException>( ( ) => web.Deserialize( ) ).Message );
        }
    }
}
