using System;
using UnityEngine;

namespace SaveIt.TypeSerializer.Unity.UnityObject
{
    /// <summary>
    ///     Saves a shader by its name and finds it again with Shader.Find.
    /// </summary>
    public class ShaderSerializer : UnityObjectSerializer
    {
        public override bool IsUsable ( System.Type type )
        {
            return type == typeof( Shader );
        }

        public override void Serialize ( object what, SaveContext context )
        {
            context.Save( ( ( Shader )what ).name, "[ShaderName]" );
        }

        public override void Deserialize ( Type type, LoadContext context )
        {
            context.CurrentInstance = Shader.Find( context.Load< string>( "[ShaderName]" ) );
        }
    }
}
