// Stand-in for Unity's UnityEngine (plain C# for building and testing), not the engine.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    internal static class Format
    {
        public static string Of ( params float[ ] values )
        {
            return "(" + string.Join( ", ", values.Select( v => v.ToString( "F1", CultureInfo.InvariantCulture ) ) ) + ")";
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2 ( float x, float y ) { this.x = x; this.y = y; }

        public override string ToString ( ) { return Format.Of( x, y ); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3 ( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3( 0, 0, 0 ); } }
        public static Vector3 one { get { return new Vector3( 1, 1, 1 ); } }

        public override string ToString ( ) { return Format.Of( x, y, z ); }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4 ( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public override string ToString ( ) { return Format.Of( x, y, z, w ); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion ( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion( 0, 0, 0, 1 ); } }

        public override string ToString ( ) { return Format.Of( x, y, z, w ); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color ( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color( 1, 1, 1, 1 ); } }

        /// <summary>
        /// Gives "(r, g, b, a)" with one decimal, while Unity's Color prints "RGBA(...)" with three
        /// decimals.
        /// </summary>
        public override string ToString ( ) { return Format.Of( r, g, b, a ); }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32 ( byte r, byte g, byte b, byte a ) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public override string ToString ( ) { return Format.Of( r, g, b, a ); }
    }

    public enum KeyCode { None, F6, F9 }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane }

    [AttributeUsage( AttributeTargets.Field )]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage( AttributeTargets.Class )]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The stub ignores the menu name, while Unity uses it to place the component in the Add
        /// Component menu.
        /// </summary>
        public AddComponentMenu ( string menuName ) { }
    }
}
