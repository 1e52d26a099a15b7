/*
 * Empty ScriptableObject asset type, created from the Data/library asset menu and referenced by
 * Boot.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/library", fileName = "library")]
public class Library : ScriptableObject
{
    
}
