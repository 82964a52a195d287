/// <summary>
/// Rows of a grid inventory that are not part of the charm grid. The value is the y of the row:
/// potions and food sit in row 100, one cell per potion storage.
/// </summary>
public enum EStorageType
{
    Eat = 100,
}
