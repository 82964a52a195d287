/*
 * Presents the choice nodes linked to its choices port and waits for the player to pick one.
 * DoSomething gathers the linked nodes, orders them by graph height, wraps each in a
 * ConversationChoice and hands the list to the current talking panel with a callback that records
 * the picked index. MoveNext then returns the node stored with that pick, so it relies on
 * DoSomething having finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using XNode;

[CreateNodeMenu("Choice Phase", 800)]
[Node.NodeTint("#FFFF00")]
public class ChoicePhaseNode : ConversationNode
{
    [Node.Input(typeConstraint = TypeConstraint.Strict)]
    public ConversationEmpty from;

    [Node.Output(connectionType = ConnectionType.Multiple)]
    public ConversationChoiceOutput choices;

    private List<ConversationChoice> openedChoices;
    private int selectedChoice = 0;

    public override IEnumerator DoSomething()
    {
        // Cleared first so a run without a talking panel keeps no list from an earlier run.
        this.openedChoices = null;

        if (Parent.CurrentTalkingPanel)
        {
            yield return base.DoSomething();

            List<ChoiceNode> choiceNodeList = new List<ChoiceNode>();
            for(int i = 0; i < GetOutputPort("choices").ConnectionCount; i++)
            {
                ChoiceNode ch = GetOutputPort("choices").GetConnection(i).node as ChoiceNode;
                choiceNodeList.Add(ch);
            }

            System.Comparison<ChoiceNode> comp = (ChoiceNode a, ChoiceNode b) =>
            {
                // Ascending y of each node's editor position, so the panel lists options in the
                // vertical order they sit in the graph.
                return a.position.y.CompareTo(b.position.y);
            };

            choiceNodeList.Sort(comp);

            this.openedChoices = new List<ConversationChoice>();
            foreach (var choice in choiceNodeList)
            {
                // Built in choiceNodeList order, so the index the panel returns selects from both
                // lists.
                this.openedChoices.Add(new ConversationChoice(choice.choiceName, choice.GetInputValue("active", true), choice));
            }

            // -1 marks no pick yet; the loop below polls once per frame until the callback stores
            // an index.
            this.selectedChoice = -1;
            Parent.CurrentTalkingPanel.OpenChoices(openedChoices, idx =>
            {
                this.selectedChoice = idx;
            });

            while (this.selectedChoice == -1)
            {
                yield return null;
            }

            if(Parent.CurrentTalkingPanel.CurrentListening)
            {
                if(this.selectedChoice >= 0 && this.selectedChoice < choiceNodeList.Count)
                {
                    if(choiceNodeList[this.selectedChoice] != null)
                    {
                        // The log records the option's localization key, not its displayed text.
                        DungeonManager.Instance.ChoiceLog(Parent.CurrentTalkingPanel.CurrentListening.Name, choiceNodeList[this.selectedChoice].choiceName.key);
                    }
                }
            }
        }
    }

    public override Transform GetFocusTarget()
    {
        if (Parent.CurrentTalkingPanel)
        {
            return Parent.CurrentTalkingPanel.CurrentListening.transform;
        }

        return base.GetFocusTarget();
    }

    public override ConversationNode MoveNext()
    {
        return openedChoices[selectedChoice].Node as ConversationNode;
    }
}
