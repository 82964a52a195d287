/*
 * Adds an IDLE-to-END transition that fires once the bullet's destroy module reports it destroyed.
 */
using System.Collections.Generic;

public class BulletAnimationTransitionController_BabaRailgun : BulletAnimationTransionController
{
    protected override List<FSMTransitionMetadata> GetTransition(Animator2D_Basic animator)
    {
        List<FSMTransitionMetadata> list = base.GetTransition(animator);
        list.Add(new FSMTransitionMetadata("IDLE", "END", new FSMTransitionCriteria(() =>
        {
            return Bullet.DestroyModule.IsDestroyed;
        }), false));

        return list;
    }
}
