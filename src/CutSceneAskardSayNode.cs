/*
 * Shows a speech bubble over a cutscene actor and holds the graph until the line is read and
 * dismissed. DoMicroEvent waits for the bubble's end of speech and pauses 0.33 s. It then enters a
 * timed wait that UpdateEvent ends after waitTime or RequestSkip ends early, and may finally wait
 * for the bubble to despawn. RequestSkip first fast-forwards the text; once despawnSkip is set, it
 * despawns the bubble outright. UpdateEvent, DoMicroEvent and RequestSkip all share waitingState.
 */
using System.Collections;
using UnityEngine;
using XNode;

[Node.NodeWidth(360)]
[Node.CreateNodeMenu("컷씬 기타/아스카드 전용 대사", 1000)]
public class CutSceneAskardSayNode : CutSceneNode {
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public TopdownActorRenderingMetadata cutSceneActor;
    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;

    public LocalizedString aName = new LocalizedString("");
    public LocalizedString say = new LocalizedString("");
    public Loc.KeywordValue keywords;
    
    public float sayTime = 0f;
    public float waitTime = 0.666f; 
    public bool waitUntilDespawn = true;
    public bool onDespawnGuide = true;
    
    [Node.Output( connectionType = Node.ConnectionType.Override )]
    public CutSceneEmpty to;

    private Timer waitTimer = new Timer(1);
    private UI_SpeechBubble currentFocusedBubble;
    private bool despawnSkip;

    private int waitingState = 0; // 0: None, 1: Waiting, 2: Skip Requested

    public override void UpdateEvent(float deltaTime) {
        base.UpdateEvent(deltaTime);
        
        if(waitingState == 1) {
            // Advances only while waitingState is 1. SetTimer(0) at the start of each run resets
            // the timer.
            if(waitTimer.Update(deltaTime)) {
                waitingState = 2;
            }
        }
    }

    #region Main
    public override IEnumerator DoMicroEvent() {
        waitTimer.time = waitTime;
        waitTimer.SetTimer(0);
        waitingState = 0; // Reset state
        var target = GetInputValue<TopdownActorRenderingMetadata>("cutSceneActor");
        // Gathers values through the port named keywords for Loc.Convert to fill into the
        // localized line.
        var keywordsIn = GetInputValues<Loc.KeywordValue>("keywords");
        despawnSkip = false;
        
        if(target) {
            var bubble = UIManager.Pool.Spawn<UI_SpeechBubble_Askard>(target.transform.position);
            var aNameString = aName.ToString();
            bubble.Initialize(target.size.y, aNameString, Loc.Convert(say.ToString(), keywordsIn), sayTime, true);
            bubble.speaker = target.transform;
            currentFocusedBubble = bubble;
            
            if(onDespawnGuide) currentFocusedBubble.EnableDespawnGuideOnEOS();
        }
        else {
            Debug.LogError("Actor 감지하지 못해 해당 말풍선은 스킵됨 : ", this);
        }
        
        // Also exits at once when there is no bubble, as when the actor was missing, so the step
        // still goes through the timed wait.
        while(currentFocusedBubble && !currentFocusedBubble.IsEOS) {
            yield return null;
        }

        yield return new WaitForSeconds(0.33f);
        // From here a skip despawns the bubble instead of fast-forwarding its text.
        despawnSkip = true;
        
        waitingState = 1;
        while(waitingState != 2) {
            yield return null;
        }
        waitingState = 0;
        
        if(waitUntilDespawn) {
            while(currentFocusedBubble && currentFocusedBubble.IsSpawned) {
                yield return null;
            }
        }
        
        currentFocusedBubble = null;
    }
    
    public override void RequestSkip() {
        base.RequestSkip();
        
        if(currentFocusedBubble) {
            if(!despawnSkip) {
                currentFocusedBubble.Skip();
            } else {
                currentFocusedBubble.Despawn();
                // Clearing the reference ends the despawn wait, and later skips fall through to
                // the waitingState branch.
                currentFocusedBubble = null;
            }
        } 
        else if(waitingState == 1) {
            waitingState = 2;
        }
    }
    #endregion;


    #region OtherMethods
    public override CutSceneNode MoveNext() { // UpdateNode를 대체하는 함수
        var connectedPort = GetOutputPort("to").Connection;

        // 연결된 노드가 있으면 해당 노드 호출
        if (connectedPort != null) {
            return connectedPort.node as CutSceneNode;
        }
        return null;
    }
    
    /// <summary>
    /// Returns the to field whichever port is asked.
    /// </summary>
    public override object GetValue(NodePort port) {
        return to;
    }
    #endregion;
}
