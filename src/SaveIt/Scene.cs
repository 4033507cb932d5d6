/*
 * Saves and restores a whole Unity scene through a context wrapped around a table serializer: a
 * file, PlayerPrefs, the web or a memory stream. Saving writes the current level name and then a
 * Scene whose gameObjects holds every saveable object except the "[SaveIt]" holder. Loading reads
 * the level name and reloads that level. Only after the holder's SaveItComponent reports the level
 * loaded does it read the Scene back, and IsLoading stays true throughout. The instance Load
 * destroys the current saveable objects, and both instance methods copy the holder's
 * ResourceEntries into the context.
 */
using System;
using System.IO;
using System.Linq;
using SaveIt.TableSerializer;
using UnityEngine;

namespace SaveIt
{
    public class Scene
    {
        [SerializeField]
        private GameObject[] gameObjects;

        /// <summary>
        /// Set to true at the start of Load and set back to false only in OnLevelLoaded, after the
        /// Scene entry has been read.
        /// </summary>
        public static bool IsLoading { get; protected set; }

        public static void LoadFromFile ( string path )
        {
            Load( new LoadContext( new TableSerializer.File( path ) ) );
        }

        public static void LoadFromPlayerPrefs ( string name )
        {
            Load( new LoadContext( new TableSerializer.PlayerPrefs( name ) ) );
        }

        public static void LoadFromWeb ( string url )
        {
            Load( new LoadContext( new Web( url ) ) );
        }

        public static void LoadFromWeb ( WWW www )
        {
            Load( new LoadContext( new Web( www ) ) );
        }

        public static void LoadFromStream ( MemoryStream stream )
        {
            Load( new LoadContext( new Memory( stream ) ) );
        }

        public static void SaveToFile ( string path )
        {
            SaveContext context = new SaveContext( new TableSerializer.File( path ) );
            Save( context );
            context.Flush( );
        }

        public static void SaveToPlayerPrefs ( string name )
        {
            SaveContext context = new SaveContext( new TableSerializer.PlayerPrefs( name ) );
            Save( context );
            context.Flush( );
        }

        public static void SaveToWeb ( string url )
        {
            SaveContext context = new SaveContext( new Web( url ) );
            Save( context );
            context.Flush( );
        }

        public static void SaveToWeb ( WWW www )
        {
            SaveContext context = new SaveContext( new Web( www ) );
            Save( context );
            context.Flush( );
        }

        public static void SaveToStream ( MemoryStream stream )
        {
            SaveContext context = new SaveContext( new Memory( stream ) );
            Save( context );
            context.Flush( );
        }

        public static void Save ( SaveContext context )
        {
            Scene scene = new Scene( );
            
            // The level name gets its own key so Load can read it and reload that level before the
            // Scene entry is touched.
            context.Save(Application.loadedLevelName, "[LoadedLevelName]");
            context.Save( scene, "[Scene]" );
        }

        public static void Load ( LoadContext context )
        {
            IsLoading = true;

            // Create SaveIt gameobject and keep it alive (kind of like a singleton).
            GameObject saveItGameObject = GameObject.Find( "[SaveIt]" );

            if ( saveItGameObject == null )
                saveItGameObject = new GameObject( "[SaveIt]" );

            SaveItComponent saveItComponent = saveItGameObject.GetComponent< SaveItComponent>( );
            if ( saveItComponent == null )
                saveItComponent = saveItGameObject.AddComponent< SaveItComponent>( );

            // After the rename, GameObject.Find("[SaveIt]") no longer returns this object, so
            // later lookups by that name reach a different object, if one exists.
            saveItGameObject.name += " (old)";

            // The handler captures this context and this object, so the Scene data is read only
            // when the component raises this event, not during this call.
            saveItComponent.UpdateCompletedLevelLoaded += ( ) =>
            {
                OnLevelLoaded( context, saveItGameObject );
            };

            // Keeps the holder alive across Application.LoadLevel so that its component can raise
            // the event and OnLevelLoaded can destroy it.
            GameObject.DontDestroyOnLoad( saveItGameObject );

            // Load the saved level.
            string levelName = context.Load< string>( "[LoadedLevelName]" );
            Application.LoadLevel( levelName );
        }
        
        /// <summary>
        /// Destroys the renamed holder, reads the Scene entry, and only then clears IsLoading.
        /// </summary>
        protected static void OnLevelLoaded(LoadContext context, GameObject oldSaveItGo)
        {
            // Destroy the old SaveIt game object.
            GameObject.DestroyImmediate( oldSaveItGo );

            // Load the saved scene.
            context.Load< Scene>( "[Scene]" );
            
            IsLoading = false;
        }

        /// <summary>
        /// Walks from go up through its parents to the nearest Saveable. A Saveable on go itself
        /// counts, one on an ancestor counts only if SaveChildren is set, and none anywhere gives
        /// false. For example, a child under a parent whose Saveable has SaveChildren false gives
        /// false, and ancestors further up are not checked.
        /// </summary>
        private bool HasSaveable ( GameObject go, GameObject current )
        {
            Saveable saveable = current.GetComponent< Saveable>( );

            if ( saveable )
            {
                if ( go != current && !saveable.SaveChildren )
                    return false;

                return true;
            }

            if ( current.transform.parent )
                return HasSaveable( go, current.transform.parent.gameObject );

            return false;
        }

        private bool HasSaveable ( GameObject go )
        {
            return HasSaveable( go, go );
        }

        private void Save ( SaveContext context, ref bool allowAutoSerialization )
        {
            GameObject saveItGo = GameObject.Find( "[SaveIt]" );
            SaveItComponent saveIt = saveItGo.GetComponent< SaveItComponent>( );

            context.ResourceEntries = saveIt.ResourceEntries;
            // Keeps every loaded GameObject that HasSaveable accepts, except the "[SaveIt]" holder
            // itself.
            gameObjects = UnityEngine.Object.FindObjectsOfType( typeof( GameObject ) ).Select( obj => ( GameObject )obj ).Where(
                go => saveItGo == go ? false : HasSaveable( go ) ).ToArray( );
        }

        private void Load ( LoadContext context, ref bool allowAutoSerialization )
        {
            GameObject saveItGo = GameObject.Find( "[SaveIt]" );
            SaveItComponent saveIt = saveItGo.GetComponent< SaveItComponent>( );

            GameObject[] gameObjects =
                UnityEngine.Object.FindObjectsOfType( typeof( GameObject ) ).Select( obj => ( GameObject )obj ).Where(
                    go => saveItGo == go ? false : HasSaveable( go ) ).ToArray( );

            // The check skips objects that are already destroyed, such as a child removed together
            // with its parent earlier in this loop.
            foreach ( GameObject go in gameObjects )
                if ( go )
                    UnityEngine.Object.DestroyImmediate( go );

            context.ResourceEntries = saveIt.ResourceEntries;
        }
    }
}
