/*
 * Body material categories, in declaration order from Metal at 0 to Slime.
 */
using UnityEngine;

public enum EBodyMaterial
{
    Metal,
    Wood,
    Flesh,
    Bone,
    Magic,
    Stone,
    Jar,
    Slime,
}
