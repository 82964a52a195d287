/*
 * Monster ranks Normal, Miniboss and Boss, plus Dummy, numbered from 0.
 */
using UnityEngine;

public enum EMonsterType
{
    Normal = 0,
    Miniboss,
    Boss,
    Dummy,
}
