/*
 * Holds the zigzag guns for each side of the arena, both starting empty.
 */
using UnityEngine;

public class BossEnvironment_LibraryGuard : BossEnvironment
{
    public LibraryGuardZigzagGun[] zigzagLeft = new LibraryGuardZigzagGun[0];
    public LibraryGuardZigzagGun[] zigzagRight = new LibraryGuardZigzagGun[0];
}
