/*
 * Saves a GameObject as keyed context entries: unique id, members, an optional prefab name, child
 * names, and each component's type name and value with a final count. On load it reuses the live
 * object with that id, else instantiates the saved prefab, else makes an empty GameObject. A found
 * or instantiated object first loses the children and components the save does not list.
 * Components are matched or added before any component data is loaded, the object stays inactive
 * until LoadCompleted, and Created is then raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SaveIt.TypeSerializer.Unity
{
    public class GameObjectSerializer : ClassSerializer
    {
        public GameObjectSerializer ( ) { }

        /// <summary>
        /// This handler is static, so it is shared by all serializer instances, and it receives the
        /// loaded GameObject and its unique id.
        /// </summary>
        public static Action< GameObject, string > Created;

        public override bool IsUsable ( System.Type type )
        {
            return type == typeof( GameObject );
        }

        /// <summary>
        ///     Serializes a GameObject.
        /// </summary>
        /// <param name="what">GameObject to save.</param>
        /// <param name="context">Context, which stores all save data.</param>
        public override void Serialize ( object what, SaveContext context )
        {
            // GetUniqueId adds a UniqueIdentifier when the object has none, so the saved id can
            // later be matched by FindGameObjectWithUniqueId.
            GameObject go = what as GameObject;

            // [UniqueId]
            context.Save( UniqueIdentifier.GetUniqueId( go ), "[UniqueId]" );


            // Save members.
            SerializeMembers( what, context );


            // [PrefabPath]
            Saveable saveable = go.GetComponent< Saveable>();
            // [PrefabPath] exists only for a Saveable with a Prefab, and Deserialize relies on it
            // to recreate an object whose id no longer matches a live object.
            if ( saveable != null && saveable.Prefab != null )
            {
                ResourceEntry prefab = context.ResourceEntries.FirstOrDefault(
                    ( entry ) => entry.Name == saveable.Prefab.name && entry.TypeName == typeof( GameObject ).FullName );

                context.Save( prefab != null ? prefab.Name : saveable.Prefab.name, "[PrefabPath]" );
            }


            // Save children.
            if ( saveable == null || saveable.SaveChildren )
            {
                context.Save( go.transform.childCount, "[ChildCount]" );

                for ( int i = 0; i < go.transform.childCount; i++ )
                    context.Save( go.transform.GetChild( i ).name, "[Child." + i + "]" );
            }


            // Save all components.
            UnityEngine.Component[ ] components = go.GetComponents< UnityEngine.Component>();
            // The counter rises only for saved components, so the [Component.i] keys stay
            // contiguous. For example, four components with one null give indices 0 to 2 and a
            // count of 3.
            int componentCount = 0;
            for ( int i = 0; i < components.Length; i++ )
            {
                if ( components[ i ] == null )
                    continue;

                if ( saveable && saveable.ComponentsToIgnore.Contains( components[ i ].GetType( ) ) )
                    continue;

                // A component whose exact type is Behaviour is treated as a missing script. Its
                // name, taken from ToString with the object name, parentheses and "UnityEngine."
                // removed, gets a leading $ so that Deserialize uses the string overloads of
                // GetComponent and AddComponent.
                if ( components[ i ].GetType( ) != typeof( Behaviour ) )
                    context.Save( components[ i ].GetType( ).GetSaveItTypeName( ), "[Component." + componentCount + ".Type]" );
                else
                {
                    // missing script
                    string missingName = components[ i ].ToString( ).Replace( go.name, string.Empty ).Replace( "(", string.Empty )
                        .Replace( ")", string.Empty ).Trim( ).Replace( "UnityEngine.", string.Empty );

                    context.Save( "$" + missingName, "[Component." + componentCount + ".Type]" );
                }

                context.Save( components[ i ], "[Component." + componentCount + ".Value]" );

                componentCount++;
            }


            // [ComponentCount]
            context.Save( componentCount, "[ComponentCount]" );
        }

        /// <summary>
        ///     Deserializes a GameObject.
        /// </summary>
        /// <param name="type">Type of object to create and initialize with deserialized data.</param>
        /// <param name="context">Context, which stores all save data.</param>
        public override void Deserialize ( System.Type type, LoadContext context )
        {
            string uniqueId = context.Load< string>( "[UniqueId]" );

            // If the caller already set CurrentInstance, that object is used as it stands, and
            // isExisting stays false, so nothing is removed from it.
            GameObject instance = context.CurrentInstance as GameObject;
            bool isExisting = false;

            // Get the game object.
            if ( context.CurrentInstance == null )
            {
                instance = UniqueIdentifier.FindGameObjectWithUniqueId( uniqueId );
                if ( instance == null )
                {
                    // Maybe it was deleted. Check if it is Instantiable.
                    if ( context.Exists( "[PrefabPath]" ) )
                    {
                        string prefabPath = context.Load< string>( "[PrefabPath]" );

                        UnityEngine.Object prefab = null;
                        ResourceEntry entry = context.ResourceEntries.FirstOrDefault(
                            ( e ) => e.Name == prefabPath && e.TypeName == typeof( GameObject ).FullName );

                        // A resource entry registered under the prefab name is used first;
                        // otherwise Resources.Load is tried with ".prefab" removed, e.g.
                        // Enemies/Orc.prefab loads as Enemies/Orc.
                        if ( entry != null )
                            prefab = entry.Resource;
                        else
                            prefab = Resources.Load( prefabPath.Replace( ".prefab", string.Empty ) );

                        if ( prefab == null )
                            throw new SaveItInvalidOperationException( "Prefab '" + prefabPath + "' not found." );

                        instance = ( GameObject )UnityEngine.Object.Instantiate( prefab );

                        isExisting = true; // Because it was instantiated.
                    }
                    else
                        instance = new GameObject( );
                }
                else
                    isExisting = true;

                context.CurrentInstance = instance;
            }


            // Remove all children and the components, which should not be saved.
            if ( isExisting )
            {
                CleanChildren( context, instance );

                CleanComponents( context, instance );
            }

            DeserializeMembers( instance, context );


            // Deactivate while loading and reactivate once loading has completed.
            if ( instance.active )
            {
                // Only an object that is active at this point is switched off and reactivated
                // later; one that was already inactive stays inactive.
                instance.active = false;

                context.LoadCompleted += ( go ) =>
                {
                    instance.active = true;
                };
            }


            // Get the component count.
            int componentCount = context.Load< int>( "[ComponentCount]" );

            var components = new List< UnityEngine.Component>( );

            // Get all the component types and find or add the components by type.
            for ( int i = 0; i < componentCount; i++ )
            {
                string typeName = context.Load< string>( "[Component." + i + ".Type]" );
                // Except skips components already claimed, so two saved components of one type map
                // to two distinct instances, and a third entry with none left falls through to
                // AddComponent.
                UnityEngine.Component component;

                // Is missing script?
                if ( typeName[ 0 ] == '$' )
                    component = instance.GetComponent( typeName.Remove( 0, 1 ) );
                else
                    component = instance.GetComponents( System.Type.GetType( typeName ) ).Except( components ).FirstOrDefault( );


                // When no free component exists, one is added by type or, for a $ entry, by name,
                // so components[i] always lines up with [Component.i.Value].
                if ( component == null )
                {
                    if ( typeName[ 0 ] == '$' )
                        component = instance.AddComponent( typeName.Remove( 0, 1 ) );
                    else
                        component = instance.AddComponent( System.Type.GetType( typeName ) );
                }

                components.Add( component );
            }


            // Load this component data after the instance of that component has been created.
            for ( int i = 0; i < componentCount; i++ )
                context.LoadToInstance< UnityEngine.Component>( "[Component." + i + ".Value]", components[ i ] );


            NotifyGameObjectCreation( uniqueId, instance );
        }

        /// <summary>
        /// Repeats Deserialize's matching without adding anything, then destroys every unmatched
        /// component except types in the Saveable's ComponentsToIgnore.
        /// </summary>
        private void CleanComponents ( LoadContext context, GameObject instance )
        {
            Saveable saveable = instance.GetComponent< Saveable>( );

            int componentCount = context.Load< int>( "[ComponentCount]" );

            var components = new List< UnityEngine.Component>( );

            // Get all the component types and find or add the components by type.
            for ( int i = 0; i < componentCount; i++ )
            {
                string typeName = context.Load< string>( "[Component." + i + ".Type]" );
                UnityEngine.Component component;

                // Is missing script?
                if ( typeName[ 0 ] == '$' )
                    component = instance.GetComponent( typeName.Remove( 0, 1 ) );
                else
                    component = instance.GetComponents( System.Type.GetType( typeName ) ).Except( components ).FirstOrDefault( );

                if ( component != null )
                    components.Add( component );
            }


            UnityEngine.Component[ ] existingComponents = instance.GetComponents< UnityEngine.Component>( );
            UnityEngine.Component[ ] newComponents = existingComponents.Except( components ).ToArray( );

            // DestroyImmediate makes a component compare equal to null under Unity's equality, so
            // the loop stops once every non-ignored extra is gone.
            while ( newComponents.Any( ( c ) => c != null && !( saveable && saveable.ComponentsToIgnore.Contains( c.GetType( ) ) ) ) )
            {
                foreach ( UnityEngine.Component c in newComponents )
                {
                    // Saveable it object is Saveable and is in the ignore list, ignore it.
                    if ( saveable && saveable.ComponentsToIgnore.Contains( c.GetType( ) ) )
                        continue;

                    // Destroy all other components.
                    UnityEngine.Object.DestroyImmediate( c );
                }
            }
        }

        /// <summary>
        /// Keeps the children whose names match saved [Child.i] entries and destroys the rest;
        /// nothing is removed when the Saveable has SaveChildren off.
        /// </summary>
        private static void CleanChildren ( LoadContext context, GameObject instance )
        {
            Saveable saveable = instance.GetComponent< Saveable>( );

            if ( saveable == null || saveable.SaveChildren )
            {
                int childCount = context.Load< int>( "[ChildCount]" );
                var children = new List< Transform>( );

                for ( int i = 0; i < childCount; i++ )
                {
                    string childName = context.Load< string>( "[Child." + i + "]" );
                    Transform child = instance.transform.FindChild( childName );

                    if ( child )
                        children.Add( child );
                }

                var allChildren = new List< Transform>( );
                for ( int i = 0; i < instance.transform.childCount; i++ )
                    allChildren.Add( instance.transform.GetChild( i ) );

                Transform[ ] newChildren = allChildren.Except( children ).ToArray( );
                foreach ( Transform child in newChildren )
                    UnityEngine.Object.DestroyImmediate( child.gameObject );
            }
        }

        /// <summary>
        /// Created fires only when a handler is attached and the instance still exists under
        /// Unity's bool test.
        /// </summary>
        private void NotifyGameObjectCreation ( string uniqueId, GameObject instance )
        {
            if ( Created != null && instance )
            {
                UnityEngine.Debug.Log( instance.name + " has been created." );

                Created( instance, uniqueId );
            }
        }
    }
}
