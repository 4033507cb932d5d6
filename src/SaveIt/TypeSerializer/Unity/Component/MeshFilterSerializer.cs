/*
 * Handles MeshFilter components through ComponentSerializer, with the "mesh" member excluded from
 * automatic member serialization.
 */
using System;
using UnityEngine;

namespace SaveIt.TypeSerializer.Unity.Component
{
    public class MeshFilterSerializer : ComponentSerializer
    {
        public MeshFilterSerializer ( ) : base( )
        {
            this.forbiddenAutoSerializeMemberNames.AddRange( new string[ ] { "mesh" } );
        }

        public override bool IsUsable ( System.Type type )
        {
            return type == typeof( MeshFilter );
        }
    }
}
