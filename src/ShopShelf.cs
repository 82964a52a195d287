/*
 * Empty networked component with no fields or behaviour of its own.
 */
using UnityEngine;
using Mirror;
using UnityEngine.Rendering;

public class ShopShelf : NetworkBehaviour 
{
}
