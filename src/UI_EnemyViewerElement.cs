/*
 * Holds the marker image that the enemy viewer rotates toward the player.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_EnemyViewerElement : MonoBehaviour
{
    public Image image;
}
