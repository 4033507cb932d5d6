/*
 * Handles Material objects. The color and main-texture members are removed from automatic
 * serialization and instead written explicitly, each only when the material's shader defines
 * _Color or _MainTex. Loading restores each of these members only if it was stored. The instance
 * is built from a Shader read before the Material exists.
 */
using System;
using UnityEngine;

namespace SaveIt.TypeSerializer.Unity.UnityObject
{
    public class MaterialSerializer : UnityObjectSerializer
    {
        public MaterialSerializer ( ) : base( )
        {
            this.forbiddenAutoSerializeMemberNames.AddRange( new string[ ] { "color", "mainTexture", "mainTextureOffset", "mainTextureScale" } );
        }

        public override bool IsUsable ( System.Type type )
        {
            return type == typeof( Material );
        }

        public override void Serialize ( object what, SaveContext context )
        {
            base.Serialize( what, context );

            Material material = ( Material )what;
            // Material.color maps to _Color and the texture members map to _MainTex, so each is
            // saved only when its shader property exists.
            if ( material.HasProperty( "_Color" ) )
                context.SaveMember( "color" );

            if ( material.HasProperty( "_MainTex" ) )
            {
                context.SaveMember( "mainTexture" );
                context.SaveMember( "mainTextureOffset" );
                context.SaveMember( "mainTextureScale" );
            }
        }

        public override void Deserialize ( Type type, LoadContext context )
        {
            base.Deserialize( type, context );

            // Checking each member separately lets a material saved without _Color or _MainTex
            // load with those members left alone.
            if ( context.MemberExists( "color" ) )
                context.LoadMember( "color" );

            if ( context.MemberExists( "mainTexture" ) )
                context.LoadMember( "mainTexture" );

            if ( context.MemberExists( "mainTextureOffset" ) )
                context.LoadMember( "mainTextureOffset" );

            if ( context.MemberExists( "mainTextureScale" ) )
                context.LoadMember( "mainTextureScale" );
        }

        /// <summary>
        /// A Material is created from a shader, so the shader stored under "member:shader" is
        /// loaded first and passed to the constructor.
        /// </summary>
        protected override object CreateInstance ( LoadContext context, Type type )
        {
            var shader = context.Load< Shader>( "member:shader" );
            var material = new Material( shader );

            return material;
        }
    }
}
