/// <summary>
/// Adds nothing to the base module, so a destroy request despawns the bullet at once.
/// </summary>
public class BulletDestroyModule_DestroyImmediate : BulletDestroyModule
{

}
