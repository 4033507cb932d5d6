// Stand-in for Unity's UnityEngine (plain C# for building and testing), not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable 660, 661

namespace UnityEngine
{
    public class Object
    {
        // Live objects in creation order.
        internal static List< Object > live = new List< Object >( );

        internal bool destroyed, isAsset, keep;

        public Object ( ) { live.Add( this ); }

        public virtual string name { get; set; } = "";

        public override string ToString ( ) { return name + " (" + GetType( ).FullName + ")"; }

        public static bool operator == ( Object a, Object b )
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals( a, b );
        }

        public static bool operator != ( Object a, Object b ) { return !( a == b ); }

        public static implicit operator bool ( Object obj ) { return ( object )obj != null && !obj.destroyed; }

        // A MemberwiseClone registered as a new live level object.
        internal Object Copy ( )
        {
            Object copy = ( Object )MemberwiseClone( );
            copy.destroyed = copy.isAsset = copy.keep = false;
            live.Add( copy );
            return copy;
        }

        public static Object Instantiate ( Object original )
        {
            // Anything but a game object gets only a member copy, on no game object's list, unlike
            // Unity, which clones a component's whole game object and returns the copy's
            // component.
            GameObject go = original as GameObject;
            if ( go == null )
                return original.Copy( );

            GameObject copy = CopyTree( go );
            copy.name = go.name + "(Clone)";
            foreach ( MonoBehaviour behaviour in copy.Tree( ).SelectMany( g => g.components ).OfType< MonoBehaviour >( ).ToList( ) )
                behaviour.Send( "Awake" );

            return copy;
        }

        private static GameObject CopyTree ( GameObject original )
        {
            GameObject copy = new GameObject( original.name );
            copy.active = original.active;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;

            foreach ( Component component in original.components.Where( c => !( c is Transform ) ) )
            {
                // A shallow member copy: references into the original hierarchy and shared
                // collections stay with the originals, unlike Unity, which remaps them inside the
                // clone and copies serialized collections.
                Component clone = ( Component )component.Copy( );
                clone.owner = copy;
                copy.components.Add( clone );
            }

            for ( int i = 0; i < original.transform.childCount; i++ )
                CopyTree( original.transform.GetChild( i ).gameObject ).transform.parent = copy.transform;

            return copy;
        }

        public static void DestroyImmediate ( Object obj )
        {
            if ( !obj || obj is Transform )
                return;

            GameObject go = obj as GameObject;
            if ( go != null )
            {
                while ( go.transform.childCount > 0 )
                    DestroyImmediate( go.transform.GetChild( 0 ).gameObject );

                go.transform.parent = null;
                foreach ( Component component in go.components )
                    component.Remove( );
                go.components.Clear( );
            }

            Component single = obj as Component;
            if ( single != null && single.owner != null )
                single.owner.components.Remove( single );

            obj.Remove( );
        }

        private void Remove ( )
        {
            destroyed = true;
            live.Remove( this );
        }

        public static Object[ ] FindObjectsOfType ( Type type )
        {
            // Inactive game objects are returned too, unlike Unity, which leaves them out.
            return live.Where( obj => !obj.isAsset && type.IsInstanceOfType( obj ) ).ToArray( );
        }

        public static void DontDestroyOnLoad ( Object target )
        {
            Component component = target as Component;
            GameObject go = component != null ? component.gameObject : target as GameObject;
            if ( go != null )
                go.keep = true;
        }
    }

    public class GameObject : Object
    {
        internal List< Component > components = new List< Component >( );

        public GameObject ( ) : this( "New Game Object" ) { }

        public GameObject ( string name )
        {
            this.name = name;
            transform = AddComponent< Transform >( );
        }

        public bool active { get; set; } = true;

        public Transform transform { get; }

        public static GameObject Find ( string name )
        {
            // Any game object with exactly this name is found, active or not, unlike Unity, which
            // skips inactive ones and treats a slash as a path.
            return live.OfType< GameObject >( ).FirstOrDefault( go => !go.isAsset && go.name == name );
        }

        public static GameObject CreatePrimitive ( PrimitiveType type )
        {
            GameObject go = new GameObject( type.ToString( ) );
            Mesh mesh = new Mesh( );
            mesh.name = type.ToString( );
            // Only a mesh filter is added, unlike Unity, which also adds a renderer and a
            // collider.
            go.AddComponent< MeshFilter >( ).sharedMesh = mesh;
            return go;
        }

        public T GetComponent< T > ( ) { return components.OfType< T >( ).FirstOrDefault( ); }

        public Component GetComponent ( string className )
        {
            return components.FirstOrDefault( c => c.GetType( ).Name == className );
        }

        public T[ ] GetComponents< T > ( ) { return components.OfType< T >( ).ToArray( ); }

        public Component[ ] GetComponents ( Type type )
        {
            return components.Where( c => type != null && type.IsInstanceOfType( c ) ).ToArray( );
        }

        public T AddComponent< T > ( ) where T : Component { return ( T )AddComponent( typeof( T ) ); }

        public Component AddComponent ( string className )
        {
            foreach ( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies( ) )
            {
                Type type = assembly.GetTypes( ).FirstOrDefault( t => t.Name == className && typeof( Component ).IsAssignableFrom( t ) );
                if ( type != null )
                    return AddComponent( type );
            }

            return null;
        }

        public Component AddComponent ( Type type )
        {
            Component component = ( Component )Activator.CreateInstance( type, true );
            component.owner = this;
            component.isAsset = isAsset;
            components.Add( component );

            MonoBehaviour behaviour = component as MonoBehaviour;
            // Awake is sent at once even on an inactive game object and no OnEnable follows,
            // unlike Unity.
            if ( behaviour != null )
                behaviour.Send( "Awake" );

            return component;
        }

        // This GameObject and its children, recursively.
        internal IEnumerable< GameObject > Tree ( )
        {
            IEnumerable< GameObject > all = new[ ] { this };
            for ( int i = 0; i < transform.childCount; i++ )
                all = all.Concat( transform.GetChild( i ).gameObject.Tree( ) );

            return all;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set { if ( owner != null ) owner.name = value; else base.name = value; }
        }

        public T GetComponent< T > ( ) { return owner.GetComponent< T >( ); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // Sends a Unity message: calls the method of that name declared on this class or a base, if any.
        internal void Send ( string message, params object[ ] args )
        {
            Type[ ] argTypes = args.Select( arg => arg.GetType( ) ).ToArray( );
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            for ( Type type = GetType( ); type != typeof( MonoBehaviour ); type = type.BaseType )
            {
                MethodInfo method = type.GetMethod( message, flags, null, argTypes, null );
                if ( method != null )
                {
                    method.Invoke( this, BindingFlags.DoNotWrapExceptions, null, args, null );
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        private List< Transform > children = new List< Transform >( );

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if ( parentTransform != null )
                    parentTransform.children.Remove( this );

                // Local position, rotation and scale stay as they were, unlike Unity's parent
                // setter, which keeps the world placement.
                parentTransform = value;
                if ( value != null )
                    value.children.Add( this );
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild ( int index ) { return children[ index ]; }

        public Transform FindChild ( string name )
        {
            return children.FirstOrDefault( child => child.gameObject.name == name );
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance ( Type type )
        {
            return ( ScriptableObject )Activator.CreateInstance( type, true );
        }
    }
}
