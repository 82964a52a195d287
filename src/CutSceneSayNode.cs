/*
 * Cut-scene dialogue step that formats a localized line with keyword substitution, shows it as a
 * speech bubble over the input actor, and holds the cut scene until the bubble ends and then a
 * wait timer elapses or a skip arrives. UpdateEvent drives that timer, RequestSkip fast-forwards
 * the bubble or ends the wait, and ForceStopMicroEvent despawns the bubble. The fields
 * currentFocusedBubble, despawnSkip and waitingState carry this state between the coroutine and
 * those calls, and MoveNext follows the "to" port.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using static Loc;
using Mirror;

[CreateNodeMenu("컷씬 대사")]
[NodeWidth(360)]
public class CutSceneSayNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public TopdownActorRenderingMetadata cutSceneActor;
    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;
    public LocalizedString aName = new LocalizedString("");
    public LocalizedString say = new LocalizedString("");
    public KeywordValue keywords;
    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;
    public ESpeechBubbleType speechBubbleType;
    public float sayTime = 0f;
    public float waitTime = 0.666f;
    public bool waitUntilDespawn = true;
    public bool onDespawnGuide = true;
    public bool showName = true;

    Timer waitTimer = new Timer(1f);
    UI_SpeechBubble currentFocusedBubble;
    bool despawnSkip = false;
    /// <summary>
    /// 0 means idle, 1 means counting down waitTimer after the bubble ended, and 2 means the wait
    /// is over; only UpdateEvent or RequestSkip move it from 1 to 2.
    /// </summary>
    int waitingState = 0;

    public override void UpdateEvent(float deltaTime)
    {
        base.UpdateEvent(deltaTime);
        if(waitingState == 1 && waitTimer.Update(deltaTime))
        {
            waitingState = 2;
        }
    }

    public override IEnumerator DoMicroEvent()
    {
        // The timer is rearmed to waitTime, 0.666 s by default, and cleared on every run, so a
        // reused node starts its wait from zero.
        waitTimer.time = waitTime;
        waitTimer.SetTimer(0f);
        waitingState = 0;
        TopdownActorRenderingMetadata actor = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");
        var sayers = GetInputValues<KeywordValue>("keywords");
        despawnSkip = false;

        if (!!actor)
        {
            string str = Loc.Convert(say.ToString(), sayers);
            str = KeywordDatabase.Convert(str);

            currentFocusedBubble = UnitAvatar.CreateSpeechBubble(speechBubbleType, actor.transform, actor.size.y, aName.ToString(), str, showName, sayTime);
            if(onDespawnGuide && (CutScenePlayer.Current || NetworkServer.active))
            {
                currentFocusedBubble.EnableDespawnGuideOnEOS();
            }

            // Waits while the bubble exists and has not reached its end of speech; if the bubble
            // is despawned and cleared early, the loop ends at once.
            while (!!currentFocusedBubble && !currentFocusedBubble.IsEOS)
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.33f);
            // From here on a skip request despawns the bubble instead of fast-forwarding its text.
            despawnSkip = true;
            waitingState = 1;
            while(waitingState != 2)
            {
                yield return null;
            }
            waitingState = 0;
        }
        if (waitUntilDespawn)
        {
            // Holds until the bubble leaves the scene, whether it despawns on its own, through a
            // skip, or through a force stop.
            while (!!currentFocusedBubble && currentFocusedBubble.IsSpawned)
            {
                yield return null;
            }
        }
        currentFocusedBubble = null;
    }

    public override void ForceStopMicroEvent()
    {
        base.ForceStopMicroEvent();
        if (currentFocusedBubble)
        {
            currentFocusedBubble.Despawn();
            currentFocusedBubble = null;
        }

        waitingState = 0;
    }

    public override void RequestSkip()
    {
        base.RequestSkip();
        // When a local cut-scene player exists or a Mirror server is active, skipping works in two
        // stages; otherwise a skip only fast-forwards the bubble text.
        if(CutScenePlayer.Current || NetworkServer.active)
        {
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
            else if(waitingState == 1)
            {
                waitingState = 2;
            }
        }
        else
        {
            if (!!currentFocusedBubble)
            {
                currentFocusedBubble.Skip();
            }
        }
    }

    public override CutSceneNode MoveNext()
    {
        var outputPort = GetOutputPort("to").Connection;
        return outputPort?.node as CutSceneNode;
    }

    public override object GetValue(NodePort port)
    {
        return to;
    }
}
