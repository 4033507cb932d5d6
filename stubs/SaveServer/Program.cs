// Stands in for a game's web backend: keeps saves POSTed to a path in memory and returns them on GET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

Dictionary< string, byte[ ]> saves = new Dictionary< string, byte[ ]>( );
string prefix = "http://127.0.0.1:" + int.Parse( args[ 0 ] ) + "/";
HttpListener listener = new HttpListener( );
listener.Prefixes.Add( prefix );
listener.Start( );
Console.WriteLine( "SaveServer listening on " + prefix );

while ( true )
{
    HttpListenerContext context = listener.GetContext( );
    HttpListenerRequest request = context.Request;
    HttpListenerResponse response = context.Response;
    string path = request.Url.AbsolutePath;
    byte[ ] body;

    if ( request.HttpMethod == "POST" )
    {
        MemoryStream stream = new MemoryStream( );
        request.InputStream.CopyTo( stream );
        saves[ path ] = stream.ToArray( );
    }
    else if ( request.HttpMethod == "GET" && saves.TryGetValue( path, out body ) )
    {
        response.ContentType = "application/octet-stream";
        response.OutputStream.Write( body, 0, body.Length );
    }
    else
        response.StatusCode = request.HttpMethod == "GET" ? 404 : 405;

    response.Close( );
}
