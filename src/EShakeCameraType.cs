/*
 * Camera shake modes, continuous or impact variants; None is 0.
 */
using UnityEngine;

 public enum EShakeCameraType
{
    None = 0,

    Continous,
    ContinousWithDirection,
    Impact,
    ImpactAmplification,
}
