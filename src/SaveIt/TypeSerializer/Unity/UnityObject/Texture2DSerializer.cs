/*
 * Saves a texture's width, height and pixels, and then runs the base serializer. On load,
 * CreateInstance builds a texture of the saved size from [width] and [height], and Deserialize
 * copies [pixels] into CurrentInstance after the base step, so CurrentInstance must hold a
 * Texture2D by then.
 */
using System;
using UnityEngine;

namespace SaveIt.TypeSerializer.Unity.UnityObject
{
    /// <summary>
    ///     Keeps a texture's size and pixels.
    /// </summary>
    public class Texture2DSerializer : UnityObjectSerializer
    {
        public override bool IsUsable ( System.Type type )
        {
            return type == typeof( Texture2D );
        }

        public override void Serialize ( object what, SaveContext context )
        {
            Texture2D texture = ( Texture2D )what;
            context.Save( texture.width, "[width]" );
            context.Save( texture.height, "[height]" );
            context.Save( texture.GetPixels( ), "[pixels]" );

            base.Serialize( what, context );
        }

        public override void Deserialize ( Type type, LoadContext context )
        {
            // The base step runs first because the pixels are written into the instance it leaves
            // in CurrentInstance.
            base.Deserialize( type, context );

            ( ( Texture2D )context.CurrentInstance ).SetPixels( context.Load< Color[ ]>( "[pixels]" ) );
        }

        protected override object CreateInstance ( LoadContext context, Type type )
        {
            return new Texture2D( context.Load< int>( "[width]" ), context.Load< int>( "[height]" ) );
        }
    }
}
