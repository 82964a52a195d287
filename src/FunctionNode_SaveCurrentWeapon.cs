/*
 * Records the observed player's equipped weapon as their starting weapon. On the server-side
 * observer it looks up the current weapon's entity id in WeaponDatabase and writes that id to the
 * player's PlayerLocalDataStorage. It also stores the id under StartingWeaponID in the current
 * save and calls SaveManager.Save only when callSave is set.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.CreateNodeMenu("Function/장착된 무기 저장하기", 700)]
public class FunctionNode_SaveCurrentWeapon : ConversationNode
{
    [Node.Input(Node.ShowBackingValue.Unconnected, Node.ConnectionType.Multiple, Node.TypeConstraint.Strict)] public ConversationEmpty from;
    [Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)] public ConversationEmpty to;
    public bool callSave;

    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        // Stops early when there is no camera or observer, or when the observer is not running on
        // the server, so nothing is stored in those cases.
        if (!GameCamera.Instance || !GameCamera.Instance.Observer || GameCamera.Instance.Observer.isServer == false)
            yield break;

        GameObject obj = GameCamera.Instance.Observer.gameObject;
        WeaponControllerSimple ws = obj.GetComponent<WeaponControllerSimple>();

        // Nothing equipped, or an id that the database does not know, also ends the node without
        // changes.
        if (ws == null || ws.currentWeapon == null)
            yield break;

        WeaponEntity wp = WeaponDatabase.FindWeaponById(ws.currentWeapon.entityId);
        if (wp == null)
            yield break;

        if (obj.TryGetComponent<PlayerLocalDataStorage>(out var data))
        {
            data.NetworkdefaultWeapon = wp.id;
        }

        if (obj.gameObject == GameCamera.Instance.Observer.gameObject)
        {
            SaveManager.Current.SetInt("StartingWeaponID", wp.id);

            if (callSave) SaveManager.Save();
        }
    }
    public override ConversationNode MoveNext()
    {
        return GetOutputPort("to").Connection.node as ConversationNode;
    }
}
