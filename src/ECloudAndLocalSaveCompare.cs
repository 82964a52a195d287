/*
 * Which save, cloud or local, a comparison picks; None is 0.
 */
using UnityEngine;

public enum ECloudAndLocalSaveCompare
{
    None = 0,
    Cloud,
    Local,
}
