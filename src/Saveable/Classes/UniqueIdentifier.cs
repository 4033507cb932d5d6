using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[AddComponentMenu( "SaveIt/Automatically created/Unique Identifier (do not use manually)" )]
public sealed class UniqueIdentifier : MonoBehaviour
{
    public string id;

    void Awake ( )
    {
        EnsureId( );
    }

    /// <summary>
    ///     Ensures the id.
    /// </summary>
    public void EnsureId ( )
    {
        if ( string.IsNullOrEmpty( id ) )
            id = System.Guid.NewGuid( ).ToString( );
    }

    /// <summary>
    ///     Gets the id.
    /// </summary>
    /// <value>The identifier.</value>
    public string Id
    {
        get
        {
            return id;
        }
    }

    /// <summary>
    ///     Gets the unique identifier of a game object.
    /// </summary>
    /// <returns>The unique identifier.</returns>
    /// <param name="go">GameObject.</param>
    public static string GetUniqueId ( GameObject go )
    {
        UniqueIdentifier uniqueId = go.GetComponent< UniqueIdentifier>( );

        if ( uniqueId == null )
        {
            uniqueId = go.AddComponent< UniqueIdentifier>( );
            uniqueId.EnsureId( );
        }

        return uniqueId.Id;
    }

    /// <summary>
    ///     Finds the game object by it's unique id.
    /// </summary>
    /// <returns>The game object with unique identifier.</returns>
    /// <param name="uniqueId">Unique Id.</param>
    public static GameObject FindGameObjectWithUniqueId ( string uniqueId )
    {
        IEnumerable< UniqueIdentifier> uniqueIdentifiers =
            Resources.FindObjectsOfTypeAll( typeof( UniqueIdentifier ) ).Select( element => ( UniqueIdentifier )element );
        UniqueIdentifier uniqueIdentifier = uniqueIdentifiers.FirstOrDefault( element => element.Id == uniqueId );

        if ( uniqueIdentifier != null )
            return uniqueIdentifier.gameObject;

        return null;
    }
}
