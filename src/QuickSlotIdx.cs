/// <summary>
/// The three weapon quick slots as IntegratedActionController numbers them: 100 basic, 101 special,
/// 102 reload (quickSlotsWeapon[0..2]).
/// </summary>
public enum QuickSlotIdx
{
    BasicAttack = 100,
    BasicAttack2 = 101,
    BasicAttack3 = 102,
}
