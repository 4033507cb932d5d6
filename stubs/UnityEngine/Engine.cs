// Stand-in for Unity's UnityEngine (plain C# for building and testing), not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Application
    {
        private static Dictionary< string, Action > levels = new Dictionary< string, Action >( );
        private static string levelName = "";

        public static string loadedLevelName { get { return levelName; } }

        /// <summary>
        /// The host can set this in the stub, while Unity's isWebPlayer is read-only and reports
        /// the platform the player is running on.
        /// </summary>
        public static bool isWebPlayer { get; set; }

        // host: registers the code that builds a level.
        public static void RegisterLevel ( string name, Action build ) { levels[ name ] = build; }

        public static void LoadLevel ( string name )
        {
            Action build;
            if ( !levels.TryGetValue( name, out build ) )
            {
                Debug.LogError( "Level '" + name + "' is not registered." );
                return;
            }

            foreach ( GameObject go in Object.live.OfType< GameObject >( ).Where( go => !go.isAsset && !go.keep && go.transform.parent == null ).ToList( ) )
                Object.DestroyImmediate( go );

            build( );
            levelName = name;
            // Every OnLevelWasLoaded receiver gets 0 here, whatever level was loaded, while Unity
            // passes the index of the level it loaded.
            Broadcast( false, "OnLevelWasLoaded", 0 );
        }

        // host: runs one frame: Update, then OnGUI, on live enabled behaviours of active GameObjects.
        public static void RunFrame ( )
        {
            Input.BeginFrame( );
            Broadcast( true, "Update" );
            Broadcast( true, "OnGUI" );
            Input.EndFrame( );
        }

        private static void Broadcast ( bool onlyActive, string message, params object[ ] args )
        {
            foreach ( MonoBehaviour behaviour in Object.live.OfType< MonoBehaviour >( ).Where( b => !b.isAsset ).ToList( ) )
                if ( behaviour && ( !onlyActive || ( behaviour.enabled && behaviour.gameObject.active ) ) )
                    behaviour.Send( message, args );
        }
    }

    public static class Input
    {
        private static HashSet< KeyCode > pressed = new HashSet< KeyCode >( ), released = new HashSet< KeyCode >( );
        private static HashSet< KeyCode > down = new HashSet< KeyCode >( ), up = new HashSet< KeyCode >( );

        public static bool GetKeyDown ( KeyCode key ) { return down.Contains( key ); }

        public static bool GetKeyUp ( KeyCode key ) { return up.Contains( key ); }

        // host: the key is down in the next RunFrame.
        public static void PressKey ( KeyCode key ) { pressed.Add( key ); }

        // host: the key is up in the next RunFrame.
        public static void ReleaseKey ( KeyCode key ) { released.Add( key ); }

        internal static void BeginFrame ( )
        {
            down = pressed;
            up = released;
            pressed = new HashSet< KeyCode >( );
            released = new HashSet< KeyCode >( );
        }

        internal static void EndFrame ( )
        {
            down.Clear( );
            up.Clear( );
        }
    }

    public static class Resources
    {
        private static Dictionary< string, Object > prefabs = new Dictionary< string, Object >( );

        public static Object Load ( string path )
        {
            Object prefab;
            return prefabs.TryGetValue( path, out prefab ) ? prefab : null;
        }

        public static Object[ ] FindObjectsOfTypeAll ( Type type )
        {
            return Object.live.Where( obj => type.IsInstanceOfType( obj ) ).ToArray( );
        }

        // host: makes the object (for a GameObject: with its components and children) an asset that Load( path ) returns.
        public static void Register ( string path, Object prefab )
        {
            GameObject go = prefab as GameObject;
            if ( go == null )
                prefab.isAsset = true;
            else
                foreach ( GameObject part in go.Tree( ) )
                {
                    part.isAsset = true;
                    part.components.ForEach( c => c.isAsset = true );
                }

            prefabs[ path ] = prefab;
        }
    }

    public static class Debug
    {
        public static void Log ( object message ) { Console.WriteLine( message ); }

        public static void LogError ( object message ) { Console.Error.WriteLine( message ); }
    }

    public static class PlayerPrefs
    {
        private static Dictionary< string, string > values = new Dictionary< string, string >( );

        public static void SetString ( string key, string value ) { values[ key ] = value; }

        public static string GetString ( string key )
        {
            string value;
            return values.TryGetValue( key, out value ) ? value : "";
        }

        public static bool HasKey ( string key ) { return values.ContainsKey( key ); }
    }

    public class WWW
    {
        private static readonly HttpClient client = new HttpClient( );

        private readonly Task request;
        private byte[ ] body = new byte[ 0 ];
        private string failure;

        public WWW ( string url )
        {
            this.url = url;
            request = Run( HttpMethod.Get, null );
        }

        public WWW ( string url, byte[ ] postData )
        {
            this.url = url;
            request = Run( HttpMethod.Post, postData );
        }

        private async Task Run ( HttpMethod method, byte[ ] postData )
        {
            try
            {
                HttpRequestMessage message = new HttpRequestMessage( method, url );
                if ( postData != null )
                {
                    message.Content = new ByteArrayContent( postData );
                    message.Content.Headers.ContentType = new MediaTypeHeaderValue( "application/octet-stream" );
                }

                using ( HttpResponseMessage response = await client.SendAsync( message ).ConfigureAwait( false ) )
                {
                    if ( response.IsSuccessStatusCode )
                        body = await response.Content.ReadAsByteArrayAsync( ).ConfigureAwait( false );
                    else
                        failure = ( int )response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch ( Exception e )
            {
                failure = e.Message;
            }
        }

        public string url { get; }

        public bool isDone { get { return request.IsCompleted; } }

        public byte[ ] bytes { get { request.Wait( ); return body; } }

        public string error { get { request.Wait( ); return failure; } }
    }
}
