/*
 * Runs a one-time meeting scene between the player and three spawned NPCs, choosing one of four
 * story stages from destiny switches. Start reads those switches into currentStory. For the first
 * two stages it also sets storyPhase to -1, so the server's Update seats the NPCs with
 * npcSitDownCoroutine before anything else. Update then waits until the observed player has
 * finished loading and stands at or above this object's height, and starts MeetCoroutine once.
 * Update and MeetCoroutine advance storyPhase only on the server, moving it from -1 to 0 to 1 to
 * 2.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class DeepCave_EndEvent_T2 : NetworkBehaviour
{
    [Header("First Meet")]
    public LocalizedString firstMeetMessage = new LocalizedString();
    [Header("Second Meet")]
    public LocalizedString secondMeetMessage = new LocalizedString();
    [Header("Third Meet")]
    public LocalizedString thirdMeetMessage = new LocalizedString();

    
    public Transform tempTarget;

    /// <summary>
    /// Stage index from 0 to 3, set in Start; it picks the dialogue branch in MeetCoroutine and the
    /// array slot in PlayCutScene.
    /// </summary>
    public int currentStory;
    /// <summary>
    /// -1 means the NPCs must sit first, 0 means waiting for the player, 1 means the meeting is
    /// running and 2 means it has finished. For stages 2 and 3 it stays at its default 0, so those
    /// stages skip the sit-down step.
    /// </summary>
    int storyPhase;

    [Header("CutScene")]
    public CutScenePlayer[] cutScenePlayers;
    
    [Header("NPC")]
    public SocialAvatarSpawer mouse;
    public SocialAvatarSpawer fox;
    public SocialAvatarSpawer lion;

    /// <summary>
    /// Bubble made by CreateSpeechBubble, kept so that the next call can despawn it first.
    /// </summary>
    UI_SpeechBubble currentSaying;

    public override void OnStartServer()
    {
        base.OnStartServer();

        
    }

    // Start is called before the first frame update
    void Start()
    {
        // The switches are checked in order, so a later one only counts when every earlier one is
        // set. For example, Meet_1 and Meet_2 set but not Meet_3 gives stage 2.
        if(SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_1"))
        {
            if(SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_2"))
            {
                if(SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_3"))
                {
                    currentStory = 3;
                }
                else
                {
                    currentStory = 2;
                }
            }
            else
            {
                currentStory = 1;
                storyPhase = -1;
            }
        }
        else
        {
            currentStory = 0;
            storyPhase = -1;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Only the server drives the scene; on clients storyPhase keeps the value Start gave it.
        if (isServer == false)
            return;
        //stand by
        if (storyPhase == -1)
        {
            // storyPhase is set to 0 before the coroutine starts, so this branch runs once and not
            // every frame.
            storyPhase = 0;
            StartCoroutine(npcSitDownCoroutine());
        }
        if (GameCamera.Instance != null && GameCamera.Instance.Observer != null)
        {
            // Any loadingScreenType other than -1 counts as still loading, so the scene keeps
            // waiting.
            if (GameCamera.Instance.Observer.loadingScreenType != -1)
                return;

            PlayerAvatar playerAvatar = GameCamera.Instance.Observer;
            if (playerAvatar == false)
                return;

            // The scene starts when the observer's y is at or above this object's y. With this
            // object at y 10, a player at 10.2 starts the meeting and a player at 9.8 does not.
            if(this.transform.position.y <= playerAvatar.transform.position.y)
            {
                if(storyPhase == 0)
                {
                    StartCoroutine(MeetCoroutine(playerAvatar, currentStory));
                    // Moving to 1 at once stops later frames from starting a second meeting while
                    // the coroutine runs.
                    storyPhase = 1;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Freezes the player, pans the camera to tempTarget, plays this stage's reaction and line,
    /// then gives control back. Each NPC is checked before use because its spawner may not have
    /// spawned one yet. Stage 3 matches no dialogue branch and only pans the camera.
    /// </summary>
    IEnumerator MeetCoroutine(PlayerAvatar playerAvatar, int story)
    {
        playerAvatar.CanMove = false;
        // In stage 2 the mouse and fox turn toward tempTarget before the lion speaks.
        if(story == 2)
        {
            if(mouse != false && mouse.SpawnedCharacter != false)
            {
                mouse.SpawnedCharacter.GetComponent<Unit_DeepCaveNpc>().ForceAimToPosition(tempTarget.position);
            }
            if(fox != false && fox.SpawnedCharacter != false)
            {
                fox.SpawnedCharacter.GetComponent<Unit_DeepCaveNpc>().ForceAimToPosition(tempTarget.position);
            }
        }
        yield return new WaitForSeconds(1.0f);
        // The camera stays on tempTarget until ResetTempTarget further down.
        GameCamera.Instance.targetTracker.SetTempTarget(tempTarget, Vector3.zero, 5.0f, false);
        yield return new WaitForSeconds(1.5f);
        if (story == 0)
        {
            if (mouse != false && mouse.SpawnedCharacter != false)
            {
                var sac = mouse.SpawnedCharacter;
                var size = sac.TopdownActor.size;
                // The fox's emoji sits at three quarters of its actor height, while the mouse's
                // and lion's sit at half.
                CreateEmoji(sac.transform.position, size.y * 0.5f, UnitAvatar.EEmoji.Surprise);
            }
            if(fox != false && fox.SpawnedCharacter != false)
            {
                var sac = fox.SpawnedCharacter;
                var size = sac.TopdownActor.size;
                CreateEmoji(sac.transform.position, size.y * 0.75f, UnitAvatar.EEmoji.Surprise);
            }
            if(lion != false && lion.SpawnedCharacter != false)
            {
                var sac = lion.SpawnedCharacter;
                var size = sac.TopdownActor.size;
                CreateEmoji(sac.transform.position, size.y * 0.5f, UnitAvatar.EEmoji.Surprise);
            }
            yield return new WaitForSeconds(1.5f);
            Debug.Log("말풍선");
            if (mouse != false && mouse.SpawnedCharacter != false)
            {
                mouse.SpawnedCharacter.CreateSpeechBubble(firstMeetMessage.ToString(), true
                    );
            }
            yield return new WaitForSeconds(3.5f);
        }
        else if(story == 1)
        {
            if (fox != false && fox.SpawnedCharacter != false)
            {
                fox.SpawnedCharacter.CreateSpeechBubble(secondMeetMessage.ToString(), true
                    );
            }
            yield return new WaitForSeconds(3.5f);
        }
        else if(story == 2)
        {
            if (lion != false && lion.SpawnedCharacter != false)
            {
                lion.SpawnedCharacter.CreateSpeechBubble(thirdMeetMessage.ToString(), true
                    );
            }
            yield return new WaitForSeconds(3.5f);
        }
        // The camera is released before talking is turned off and movement is restored. The
        // coroutine ends by setting storyPhase to 2, so Update never restarts the scene.
        GameCamera.Instance.targetTracker.ResetTempTarget();

        if (lion != false && lion.SpawnedCharacter != false)
        {
            // After any stage, all three NPCs lose CanTalk, not only the one that spoke.
            lion.SpawnedCharacter.CanTalk = false;
        }
        if (fox != false && fox.SpawnedCharacter != false)
        {
            fox.SpawnedCharacter.CanTalk = false;
        }

        if (mouse != false && mouse.SpawnedCharacter != false)
        {
            mouse.SpawnedCharacter.CanTalk = false;
        }
        playerAvatar.CanMove = true;
        storyPhase = 2;
    }

    [Client]
    public void CreateEmoji(Vector3 position, float height, UnitAvatar.EEmoji emoji)
    {
        // The offset is half of this object's x scale to the right and a tiny step down; it does
        // not depend on the NPC passed in.
        Vector3 addPos = new Vector3(this.transform.localScale.x * 0.5f, -0.0001f);
        SpriteFx fx;
        // Surprise, Question and Talk each have their own pool entry; any other emoji falls back
        // to the sweat effect.
        switch (emoji)
        {
            case UnitAvatar.EEmoji.Surprise:
                fx = SpriteFx.Pool.Spawn("Emoji-Surprised", position + addPos);
                break;
            case UnitAvatar.EEmoji.Question:
                fx = SpriteFx.Pool.Spawn("Emoji-Wonder", position + addPos);
                break;
            case UnitAvatar.EEmoji.Talk:
                fx = SpriteFx.Pool.Spawn("Emoji-Talk", position + addPos);
                break;
            default:
                fx = SpriteFx.Pool.Spawn("Emoji-Sweat", position + addPos);
                break;
        }
        // The height is applied only when Spawn returned an effect.
        if (fx)
        {
            fx.SetBodyYPos(height);
        }
    }

    /// <summary>
    /// 말풍선 만들기
    /// </summary>
    [Client]
    public UI_SpeechBubble CreateSpeechBubble(Transform speaker, string saying, string name, float height, float time)
    {
        // Only one bubble is tracked: the previous one is despawned before the new one takes its
        // place.
        if (currentSaying)
        {
            currentSaying.Despawn();
            currentSaying = null;
        }
        currentSaying = UIManager.Pool.Spawn<UI_SpeechBubble>(speaker.position);
        currentSaying.Initialize(height, name, saying, time, false);
        currentSaying.speaker = speaker;

        // Each line is also written to the game log in white, as name : "saying".
        GameLogWriter.Instance.WriteLog(name + " : \"" + saying + "\"", Color.white);
        return currentSaying;
    }

    /// <summary>
    /// Repeats at the end of each frame until all three NPCs exist, setting CanTalk to false on
    /// each one it reaches. If the mouse or fox is missing, continue jumps straight to the do-while
    /// condition. The later NPCs are then not handled on that pass and wait until the earlier ones
    /// have spawned.
    /// </summary>
    IEnumerator npcCantTalkCoroutine()
    {
        bool flag = true;
        do
        {
            yield return new WaitForEndOfFrame();
            flag = true;

            if (mouse != false && mouse.SpawnedCharacter != false)
            {
                mouse.SpawnedCharacter.CanTalk = false;
            }
            else
            {
                flag = false; continue;
            }
            if (fox != false && fox.SpawnedCharacter != false)
            {
                fox.SpawnedCharacter.CanTalk = false;
            }
            else
            {
                flag = false; continue;
            }
            if (lion != false && lion.SpawnedCharacter != false)
            {
                lion.SpawnedCharacter.CanTalk = false;
            }
            else
            {
                flag = false;
            }
        } while (flag == false);
    }

    /// <summary>
    /// Uses the same retry pattern as npcCantTalkCoroutine but calls SitDown. NPCs that are already
    /// present are told to sit again on every pass until the last one spawns.
    /// </summary>
    IEnumerator npcSitDownCoroutine()
    {
        bool flag = true;
        do
        {
            yield return new WaitForEndOfFrame();
            flag = true;

            if (mouse != false && mouse.SpawnedCharacter != false)
            {
                mouse.SpawnedCharacter.GetComponent<Unit_DeepCaveNpc>().SitDown();
            }
            else
            {
                flag = false; continue;
            }
            if (fox != false && fox.SpawnedCharacter != false)
            {
                fox.SpawnedCharacter.GetComponent<Unit_DeepCaveNpc>().SitDown();
            }
            else
            {
                flag = false; continue;
            }
            if (lion != false && lion.SpawnedCharacter != false)
            {
                lion.SpawnedCharacter.GetComponent<Unit_DeepCaveNpc>().SitDown();
            }
            else
            {
                flag = false;
            }
        } while (flag == false);
    }

    public void PlayCutScene()
    {
        // Only the upper bound is checked; with three cut scene players, stage 3 plays nothing.
        if(currentStory >= cutScenePlayers.Length)
        {
            return;
        }

        cutScenePlayers[currentStory].PlayCutScene();
    }
}
