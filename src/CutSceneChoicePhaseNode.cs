/*
 * Presents a set of choices and branches the cutscene to the one picked. DoMicroEvent reads each
 * CutSceneChoiceNode wired to the choices port and orders them by graph position. It opens
 * UI_ConversationChoicePanel near the target actor, or the current player, and waits until the
 * panel callback stores an index in selectedChoice. MoveNext then returns the node recorded with
 * that choice, and ForceStopMicroEvent closes the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

[Node.CreateNodeMenu("컷씬 선택지 페이즈", 1000)]
public class CutSceneChoicePhaseNode : CutSceneNode {
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public TopdownActorRenderingMetadata target;

    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    [Node.Output(connectionType = Node.ConnectionType.Multiple)]
    public CutSceneChoiceOutput choices;

    private List<ConversationChoice> openedChoices = null;
    
    private int selectedChoice;
    
    #region Main
    public override IEnumerator DoMicroEvent() {

        var tempNodeOrderList = new List<CutSceneChoiceNode>();
        var choiceNodePort = GetOutputPort("choices");
        for(int i = 0; i < choiceNodePort.ConnectionCount; i++) {
            var choiceNode = choiceNodePort.GetConnection(i).node as CutSceneChoiceNode;
            tempNodeOrderList.Add(choiceNode);
        }
        // Orders by ascending y position, so the list follows the node layout rather than the
        // wiring order.
        tempNodeOrderList.Sort((CutSceneChoiceNode a, CutSceneChoiceNode b) => { return a.position.y.CompareTo(b.position.y); } );

        openedChoices = new List<ConversationChoice>();
        foreach(var DATA in tempNodeOrderList) {
            // An unconnected active input falls back to true. The choice node itself is stored so
            // MoveNext can return it as the next step.
            openedChoices.Add(new ConversationChoice(DATA.choiceName, DATA.GetInputValue<bool>("active", true), DATA));
        }
        
        var panel = UIManager.Instance.GetElement<UI_ConversationChoicePanel>();
        // The callback stores the index only when CutScenePlayer.Current is set or the Mirror
        // server is active, the same condition passed as the last argument.
        panel.SetChoices(openedChoices, idx => { if(CutScenePlayer.Current) {selectedChoice = idx; } else if(Mirror.NetworkServer.active) { selectedChoice = idx; } }, CutScenePlayer.Current || Mirror.NetworkServer.active);
        panel.Open();
        var actor = GetInputValue<TopdownActorRenderingMetadata>("target");
        if(actor) {
            panel.transform.position = actor.transform.position;
        } else if(CombatManager.Instance.CurrentPlayer != null) {
            panel.transform.position = CombatManager.Instance.CurrentPlayer.transform.position;
        }
        
        // Reset just before waiting so an index left from an earlier run cannot end the wait.
        selectedChoice = -1;
        while(selectedChoice == -1) {
            yield return null;
        }
    }
    #endregion;


    #region OtherMethods
    public override CutSceneNode MoveNext() { // UpdateNode를 대체하는 함수
        return openedChoices[selectedChoice].Node as CutSceneNode;
    }
    
    public override void ForceStopMicroEvent() {
        base.ForceStopMicroEvent();

        var panel = UIManager.Instance.GetElement<UI_ConversationChoicePanel>();
        if(panel) {
            panel.Close();
        }
    }
    #endregion;
}

[System.Serializable]
public class CutSceneChoiceOutput {
}
