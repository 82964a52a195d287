/*
 * Declares a Unity component that has no fields or methods.
 */
using UnityEngine;

public class PlayerAvatarAim : MonoBehaviour
{
}
