/*
 * Cut-scene facing: Left is -1 and Right is 1, so casting to int gives a horizontal sign.
 */
using UnityEngine;

public enum CutSceneDirection
{
    Left = -1,
    Right = 1,
}
