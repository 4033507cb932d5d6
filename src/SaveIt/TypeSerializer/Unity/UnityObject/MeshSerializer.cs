/*
 * Handles Mesh objects only. Serialize adds nothing to the UnityObjectSerializer base, and
 * Deserialize is inherited unchanged.
 */
using System;
using UnityEngine;

namespace SaveIt.TypeSerializer.Unity.UnityObject
{
    public class MeshSerializer : UnityObjectSerializer
    {
        public override bool IsUsable ( System.Type type )
        {
            return type == typeof( Mesh );
        }

        public override void Serialize ( object what, SaveContext context )
        {
            base.Serialize( what, context );
        }
    }
}
