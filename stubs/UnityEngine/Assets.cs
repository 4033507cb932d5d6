// Stand-in for Unity's UnityEngine (plain C# for building and testing), not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static Dictionary< string, Shader > shaders = new Dictionary< string, Shader >( );

        private Shader ( ) { }

        /// <summary>
        /// In this stub any name gives a shader, created and cached on first use, unlike Unity,
        /// whose Shader.Find gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find ( string name )
        {
            Shader shader;
            if ( !shaders.TryGetValue( name, out shader ) )
                shaders[ name ] = shader = new Shader { name = name };

            return shader;
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private Color[ ] pixels;

        public Texture2D ( int width, int height )
        {
            this.width = width;
            this.height = height;
            pixels = new Color[ width * height ];
        }

        public int width { get; }

        public int height { get; }

        public Color[ ] GetPixels ( ) { return ( Color[ ] )pixels.Clone( ); }

        public void SetPixels ( Color[ ] colors ) { pixels = ( Color[ ] )colors.Clone( ); }
    }

    public class Material : Object
    {
        public Material ( Shader shader ) { this.shader = shader; }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = new Vector2( 1, 1 );

        /// <summary>
        /// Only _Color and _MainTex count as present here, whatever the shader, unlike Unity, which
        /// checks the properties of the material's shader.
        /// </summary>
        public bool HasProperty ( string name ) { return name == "_Color" || name == "_MainTex"; }
    }

    public class Mesh : Object
    {
        public Mesh ( ) { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
    }

    public class AudioSource : Behaviour
    {
        private bool playing;

        public bool isPlaying { get { return playing; } }

        public void Play ( ) { playing = true; }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public float lifetime;
        }

        private Particle[ ] particles = new Particle[ 0 ];

        public int particleCount { get { return particles.Length; } }

        public int GetParticles ( Particle[ ] particles )
        {
            int count = Math.Min( particles.Length, this.particles.Length );
            Array.Copy( this.particles, particles, count );
            return count;
        }

        public void SetParticles ( Particle[ ] particles, int size ) { this.particles = particles.Take( size ).ToArray( ); }
    }

    public class SkinnedMeshRenderer : Component
    {
        public Transform[ ] bones { get; set; } = new Transform[ 0 ];
    }

    public class AnimationClip : Object
    {
        public AnimationClip ( ) { }
    }

    // A plain class, not a UnityEngine.Object.
    public class AnimationState
    {
        internal AnimationState ( AnimationClip clip, string name )
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; }
        public string name { get; set; }
        public float speed { get; set; } = 1;
    }

    public class Animation : Behaviour, IEnumerable
    {
        private List< AnimationState > states = new List< AnimationState >( );

        public AnimationState this[ string name ] { get { return states.FirstOrDefault( state => state.name == name ); } }

        public void AddClip ( AnimationClip clip, string newName )
        {
            AnimationState state = new AnimationState( clip, newName );
            int index = states.FindIndex( old => old.name == newName );
            if ( index >= 0 )
                states[ index ] = state;
            else
                states.Add( state );
        }

        public IEnumerator GetEnumerator ( ) { return states.GetEnumerator( ); }
    }
}
