using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     Marks a game object to be saved with the scene.
/// </summary>
[AddComponentMenu( "SaveIt/Saveable" )]
public class Saveable : MonoBehaviour
{
    /// <summary>
    ///     Saves the children of this game object, too.
    /// </summary>
    public bool SaveChildren = true;

    /// <summary>
    ///     The prefab this game object is an instance of (one of the resource entries).
    /// </summary>
    public GameObject Prefab;

    /// <summary>
    ///     Types of the components that are neither saved nor removed on load.
    /// </summary>
    public List< Type> ComponentsToIgnore = new List< Type>( );

    /// <summary>
    ///     Per component type, the names of the members that are not saved.
    /// </summary>
    public List< KeyValuePair< Type, string[ ]>> MembersToIgnore = new List< KeyValuePair< Type, string[ ]>>( );
}
