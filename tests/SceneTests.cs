/*
 * Saves the scene of the stub engine to a memory stream, loads it back and checks the game
 * objects, components and references afterwards. BuildLevel registers and loads a level holding a
 * [SaveIt] object with resource entries, a Saveable Root with a plain child named Child, and a
 * Saveable Other, then returns Root. SaveAndLoad saves, rewinds, loads and runs one frame, and
 * each test then looks objects up again by name. The tests cover prefab instances, private
 * serialized fields, references to resources and scene objects, engine components, and the quick
 * save and quick load keys.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SaveIt.TypeSerializer.Unity;
using UnityEngine;
using Xunit;

namespace SaveIt.Tests
{
    public class Mover : MonoBehaviour
    {
        public float Speed;
        public Transform Target;
        public Material Paint;
        /// <summary>
        /// Private but marked SerializeField; the test reads it back through Hidden to see that it
        /// survived.
        /// </summary>
        [SerializeField] private int hidden;

        public int Hidden { get { return hidden; } set { hidden = value; } }
    }

    public class SceneTests
    {
        private static GameObject BuildLevel( string level, params UnityEngine.Object[ ] resources )
        {
            Application.RegisterLevel( level, ( ) =>
            {
                // Each resource becomes an entry of its name, full type name and object, and the
                // tests expect saved references to these resources to load as the same instances.
                new GameObject( "[SaveIt]" ).AddComponent< SaveItComponent>( ).ResourceEntries = resources.Select( resource =>
                    new ResourceEntry { Name = resource.name, TypeName = resource.GetType( ).FullName, Resource = resource } ).ToArray( );
                new GameObject( "Root" ).AddComponent< Saveable>( );
                // Child has no Saveable of its own, yet it is expected back under Root, since
                // Saveable.SaveChildren is true by default.
                new GameObject( "Child" ).transform.parent = GameObject.Find( "Root" ).transform;
                new GameObject( "Other" ).AddComponent< Saveable>( );
            } );
            Application.LoadLevel( level );
            return GameObject.Find( "Root" );
        }

        private static void SaveAndLoad( )
        {
            MemoryStream stream = new MemoryStream( );
            Scene.SaveToStream( stream );
            stream.Position = 0;
            Scene.LoadFromStream( stream );
            // The extra frame lets Update-driven work run before the asserts, such as the
            // SaveItComponent event raised in the first Update after a level was loaded.
            Application.RunFrame( );
        }

        [Fact]
        public void SceneRoundTripRestoresHierarchyReferencesPrefabsAndPlayingAudio( )
        {
            GameObject prefab = new GameObject( "Crate" );
            // The prefab names itself as its Prefab, and Camera is listed in ComponentsToIgnore
            // before a Camera is added, so the camera is never saved.
            prefab.AddComponent< Saveable>( ).Prefab = prefab;
            prefab.GetComponent< Saveable>( ).ComponentsToIgnore.Add( typeof( Camera ) );
            prefab.AddComponent< Camera>( );
            Resources.Register( "Crate", prefab );
            GameObject barrel = new GameObject( "Barrel" );
            barrel.AddComponent< Saveable>( ).Prefab = barrel;
            Resources.Register( "Barrel", barrel );
            Material paint = new Material( Shader.Find( "Diffuse" ) ) { name = "Paint" };

            GameObject root = BuildLevel( "SceneRoundTrip", prefab, paint );
            root.transform.localPosition = new Vector3( 1, 2, 3 );
            Mover mover = root.AddComponent< Mover>( );
            mover.Speed = 5;
            mover.Hidden = 7;
            mover.Target = GameObject.Find( "Other" ).transform;
            mover.Paint = paint;
            root.AddComponent< Mover>( ).Speed = 6;
            root.AddComponent< AudioSource>( ).Play( );
            // The crate clone's field of view is set to 10, while the barrel clone, which ignores
            // nothing, is moved to 4, 5, 6 on the next line.
            GameObject crate = ( GameObject )UnityEngine.Object.Instantiate( prefab );
            crate.GetComponent< Camera>( ).fieldOfView = 10;
            ( ( GameObject )UnityEngine.Object.Instantiate( barrel ) ).transform.localPosition = new Vector3( 4, 5, 6 );

            var created = new List< string>( );
            // Records the name of each game object the serializer creates during the load; it is
            // set back to null after the load.
            GameObjectSerializer.Created = ( go, id ) => created.Add( go.name );
            SaveAndLoad( );
            GameObjectSerializer.Created = null;

            Assert.False( Scene.IsLoading );
            root = GameObject.Find( "Root" );
            Assert.True( root.active );
            Assert.Equal( new Vector3( 1, 2, 3 ), root.transform.localPosition );
            Assert.Equal( "Child", root.transform.GetChild( 0 ).name );
            // Both Movers on Root must come back, in the order they were added.
            Assert.Equal( new[ ] { 5f, 6f }, root.GetComponents< Mover>( ).Select( m => m.Speed ) );
            mover = root.GetComponent< Mover>( );
            Assert.Equal( 7, mover.Hidden );
            Assert.Same( GameObject.Find( "Other" ).transform, mover.Target );
            // Same rather than Equal: the material must resolve to the registered resource, not to
            // a copy.
            Assert.Same( paint, mover.Paint );
            Assert.True( root.GetComponent< AudioSource>( ).isPlaying );
            // 60, not 10: the ignored camera is not saved, so the loaded crate's camera keeps the
            // value it starts with.
            Assert.Equal( 60, GameObject.Find( "Crate(Clone)" ).GetComponent< Camera>( ).fieldOfView );
            Assert.Equal( new Vector3( 4, 5, 6 ), GameObject.Find( "Barrel(Clone)" ).transform.localPosition );
            // Both the prefab instance and the plain child are expected among the objects the load
            // created.
            Assert.Contains( "Crate(Clone)", created );
            Assert.Contains( "Child", created );
        }

        [Fact]
        public void SceneRoundTripKeepsEngineComponents( )
        {
            // Child is given a different mesh below, yet after loading its mesh filter must hold
            // this exact entry.
            Mesh builtInCube = new Mesh { name = "$Cube" }; // a game's entry for Unity's cube
            GameObject root = BuildLevel( "EngineComponents", builtInCube );
            GameObject.Find( "Child" ).AddComponent< MeshFilter>( ).sharedMesh = new Mesh { name = "Cube Instance" };
            Texture2D texture = new Texture2D( 2, 1 );
            texture.SetPixels( new[ ] { new Color( 1, 0, 0, 1 ), new Color( 0, 1, 0, 1 ) } );
            Mover mover = root.AddComponent< Mover>( );
            // The shader comes back by name through Shader.Find, and the color and both texture
            // pixels are compared after the load.
            mover.Paint = new Material( Shader.Find( "Specular" ) ) { color = new Color( 0, 0, 1, 1 ), mainTexture = texture };
            root.AddComponent< MeshFilter>( ).sharedMesh = new Mesh { name = "Blade" };
            root.AddComponent< Camera>( ).fieldOfView = 30;
            // One particle with a lifetime of 4, read back with GetParticles after the load.
            root.AddComponent< ParticleSystem>( ).SetParticles( new[ ] { new ParticleSystem.Particle { lifetime = 4 } }, 1 );
            // The bone refers to a scene transform and must come back as the loaded Child's
            // transform.
            root.AddComponent< SkinnedMeshRenderer>( ).bones = new[ ] { GameObject.Find( "Child" ).transform };
            Animation animation = root.AddComponent< Animation>( );
            animation.AddClip( new AnimationClip { name = "Run" }, "Run" );
            // The speed of the Run state must still be 2 after the load.
            animation[ "Run" ].speed = 2;

            SaveAndLoad( );

            root = GameObject.Find( "Root" );
            Material paint = root.GetComponent< Mover>( ).Paint;
            Assert.Equal( "Specular", paint.shader.name );
            Assert.Equal( new Color( 0, 0, 1, 1 ), paint.color );
            Assert.Equal( texture.GetPixels( ), ( ( Texture2D )paint.mainTexture ).GetPixels( ) );
            Assert.Equal( "Blade", root.GetComponent< MeshFilter>( ).sharedMesh.name );
            Assert.Same( builtInCube, GameObject.Find( "Child" ).GetComponent< MeshFilter>( ).sharedMesh );
            Assert.Equal( 30, root.GetComponent< Camera>( ).fieldOfView );
            ParticleSystem.Particle[ ] particles = new ParticleSystem.Particle[ 1 ];
            root.GetComponent< ParticleSystem>( ).GetParticles( particles );
            Assert.Equal( 4, particles[ 0 ].lifetime );
            Assert.Same( GameObject.Find( "Child" ).transform, Assert.Single( root.GetComponent< SkinnedMeshRenderer>( ).bones ) );
            Assert.Equal( 2, root.GetComponent< Animation>( )[ "Run" ].speed );
        }

        [Fact]
        public void QuickSaveAndQuickLoadKeys( )
        {
            GameObject root = BuildLevel( "QuickSave" );
            SceneLoadSaveComponent quick = GameObject.Find( "[SaveIt]" ).AddComponent< SceneLoadSaveComponent>( );
            // A random file in the temp folder, so that each run quick saves to a new file.
            quick.QuickSaveName = Path.Combine( Path.GetTempPath( ), Path.GetRandomFileName( ) );
            root.transform.localScale = new Vector3( 2, 2, 2 );

            // Each key is held for one frame and released for the next, F6 first, which is
            // expected to save, and then F9, which is expected to load.
            foreach ( KeyCode key in new[ ] { KeyCode.F6, KeyCode.F9 } )
            {
                Input.PressKey( key );
                Application.RunFrame( );
                Input.ReleaseKey( key );
                Application.RunFrame( );
                // The scale is zeroed on the Root found before the keys were pressed, so the final
                // check passes only if F9 brought back the 2, 2, 2 that F6 saved.
                root.transform.localScale = Vector3.zero;
            }

            Assert.Equal( new Vector3( 2, 2, 2 ), GameObject.Find( "Root" ).transform.localScale );
        }
    }
}
