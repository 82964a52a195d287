/*
 * Cutscene node that shows a tree-style speech bubble over the actor wired to cutSceneActor. It
 * then waits in stages: until the bubble's text finishes, a fixed 0.33 s, a waitTime timer
 * advanced by UpdateEvent, and optionally until the bubble despawns. RequestSkip acts on whichever
 * stage is current. waitingState, despawnSkip and currentFocusedBubble are the state shared by the
 * coroutine, UpdateEvent and RequestSkip.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 기타/컷씬 나무 전용 대사", 1000), NodeWidth(360)]
public class CutSceneTreeSayNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Inherited)]
    public TopdownActorRenderingMetadata cutSceneActor;
    [Input(typeConstraint = TypeConstraint.Inherited)]
    public CutSceneEmpty from;

    public Loc.KeywordValue keywords;

    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    public float sayTime = 5f;

    private Timer waitTimer = new Timer(1f);
    public LocalizedString aName = new LocalizedString("");
    public LocalizedString say = new LocalizedString("");
    public float waitTime = .666f;
    public bool waitUntilDespawn = true;
    public bool onDespawnGuide = true;

    UI_SpeechBubble currentFocusedBubble;

    bool despawnSkip = false;
    /// <summary>
    /// 0 is idle, 1 means the timer is running and 2 means it is done; UpdateEvent or a skip moves
    /// 1 to 2, which releases the coroutine.
    /// </summary>
    int waitingState = 0;

    public override void UpdateEvent(float deltaTime)
    {
        base.UpdateEvent(deltaTime);
        if (waitingState == 1)
        {
            if (waitTimer.Update(deltaTime))
            {
                waitingState = 2;
            }
        }
    }

    public override IEnumerator DoMicroEvent()
    {
        // The timer is reset on every run so a reused node starts a fresh waitTime, for example
        // 0.666 s by default.
        waitTimer.time = waitTime;
        waitTimer.SetTimer(0);
        waitingState = 0;

        TopdownActorRenderingMetadata actor = GetInputValue("cutSceneActor", (TopdownActorRenderingMetadata)null);
        Loc.KeywordValue[] kws = GetInputValues("keywords", new Loc.KeywordValue[0]);
        despawnSkip = false;
        if (actor)
        {
            var bubble = UIManager.Pool.Spawn<UI_SpeechBubble_Tree>(actor.transform.position);
            string n = aName.ToString();
            string my_msg = Loc.Convert(say.ToString(), kws);
            my_msg = KeywordDatabase.Convert(my_msg);
            bubble.Initialize(actor.size.y, n, my_msg, sayTime, true);
            bubble.speaker = actor.transform;
            currentFocusedBubble = bubble;
            if (onDespawnGuide)
                currentFocusedBubble.EnableDespawnGuideOnEOS();
        }
        else
        {
            // No bubble is spawned here, so when currentFocusedBubble is null the bubble waits
            // below pass at once.
            Debug.LogError("Actor 감지하지 못해 해당 말풍선은 스킵됨 : ", this);
        }

        while (currentFocusedBubble && !currentFocusedBubble.IsEOS)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.33f);

        // From this point a skip despawns the bubble instead of fast-forwarding its text.
        despawnSkip = true;
        waitingState = 1;
        while (waitingState != 2)
        {
            yield return null;
        }
        waitingState = 0;

        if (waitUntilDespawn)
        {
            // Unity's object null check also ends this loop if the bubble is destroyed or cleared
            // by RequestSkip.
            while (currentFocusedBubble && currentFocusedBubble.IsSpawned)
            {
                yield return null;
            }
        }

        currentFocusedBubble = null;
        yield break;
    }

    public override void RequestSkip()
    {
        base.RequestSkip();
        // A first skip fast-forwards the text. After the text stage, a skip despawns the bubble
        // and drops the reference. With no bubble, a skip ends the timer stage by jumping
        // waitingState from 1 to 2.
        if (currentFocusedBubble)
        {
            if (!despawnSkip)
            {
                currentFocusedBubble.Skip();
            }
            else
            {
                currentFocusedBubble.Despawn();
                currentFocusedBubble = null;
            }
        }
        else
        {
            if (waitingState == 1)
            {
                waitingState = 2;
            }
        }
    }

    public override CutSceneNode MoveNext()
    {
        var port = GetOutputPort("to").Connection;
        if (port != null)
        {
            var node = port.node as CutSceneNode;
            return node;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Every port reads as the to field.
    /// </summary>
    public override object GetValue(NodePort port)
    {
        return to;
    }


}
