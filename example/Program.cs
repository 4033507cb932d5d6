// The host's part: Unity would load these scripts; here one level is built and frames are run by hand.
using System;
using SaveIt;
using UnityEngine;

public class Spinner : MonoBehaviour
{
    public float Speed = 1;
    public Transform Target;
}

public static class Program
{
    public static void Main( string[ ] args )
    {
        Application.RegisterLevel( "Main", ( ) =>
        {
            new GameObject( "[SaveIt]" ).AddComponent< SaveItComponent>( );
            SceneLoadSaveComponent quick = new GameObject( "QuickSave" ).AddComponent< SceneLoadSaveComponent>( );
            if ( args.Length > 0 )
                quick.QuickSaveName = args[ 0 ];

            GameObject player = new GameObject( "Player" );
            player.AddComponent< Saveable>( );
            new GameObject( "Hand" ).transform.parent = player.transform;
            player.AddComponent< Spinner>( ).Target = player.transform.GetChild( 0 );
        } );
        Application.LoadLevel( "Main" );
        Application.RunFrame( );

        GameObject go = GameObject.Find( "Player" );
        go.transform.localPosition = new Vector3( 1, 2, 3 );
        go.GetComponent< Spinner>( ).Speed = 2;
        Press( KeyCode.F6 );
        Print( "after the save" );

        go.transform.localPosition = new Vector3( 9, 9, 9 );
        go.GetComponent< Spinner>( ).Speed = 9;
        // Hand is destroyed so the output shows whether the load brings back the child and
        // Spinner.Target.
        UnityEngine.Object.DestroyImmediate( GameObject.Find( "Hand" ) );
        Print( "after the change" );

        Press( KeyCode.F9 );
        // Loading can take several frames, so frames run until Scene.IsLoading turns false.
        while ( Scene.IsLoading )
            Application.RunFrame( );
        Print( "after the load" );
    }

    /// <summary>
    /// The key is down during one frame, and then a frame runs with it released.
    /// </summary>
    private static void Press( KeyCode key )
    {
        Input.PressKey( key );
        Application.RunFrame( );
        Input.ReleaseKey( key );
        Application.RunFrame( );
    }

    private static void Print( string when )
    {
        GameObject go = GameObject.Find( "Player" );
        Spinner spinner = go.GetComponent< Spinner>( );
        // Target is tested with UnityEngine.Object's bool conversion, and when that is false, none
        // is printed.
        Console.WriteLine( "{0}: Player at {1}, children {2}, Speed {3}, Target {4}", when, go.transform.localPosition,
            go.transform.childCount, spinner.Speed, spinner.Target ? spinner.Target.name : "none" );
    }
}
