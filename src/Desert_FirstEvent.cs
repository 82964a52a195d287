/*
 * Spawns a scripted NPC on the server from a SocialIDEntity, then has it start talking to the
 * camera's observer once that avatar comes within 3.2 units. OnStartServer builds and sets up the
 * NPC and stores its AI in a SyncVar. Update polls on a timer and reads that field, so it does
 * nothing until the spawn has happened. The talk fires at most once per instance of this
 * component, and can also be blocked by an optional destiny switch.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Mirror;

public class Desert_FirstEvent : NetworkBehaviour
{
    [Header("ArmadilloNPC")]
    public SocialIDEntity rabbitNPC;
    /// <summary>
    /// Assigned only by OnStartServer; while it is null, the proximity check in Update skips
    /// everything.
    /// </summary>
    [SyncVar] public UnitAI_NewBasic spawnedNPC = null;

    public RoleGraph roleOverride;

    // -- Private Vars

    private bool talkToPlayerClientside = false;

    // -- End of Private Vars

    // -- Timers

    private Timer checkTimer = new Timer(0.25f);

    // -- End of Timers

    public string destinySwitchCriteria = "";

    void Update() {
        // The nested checks run only when checkTimer reports its interval (constructed with 0.25)
        // has passed, not every frame.
        if (checkTimer.Update(Time.deltaTime)) {
            if (spawnedNPC) {
                if (!spawnedNPC.Avatar.IsDead) {
                    if (!spawnedNPC.Avatar.IsInBattle) {
                        if (!talkToPlayerClientside) {
                            // With empty or whitespace criteria the switch test is skipped, so
                            // talkToPlayerClientside alone keeps the talk from repeating.
                            if (string.IsNullOrWhiteSpace(destinySwitchCriteria) || !SwitchManager.GetDestinySwitch(destinySwitchCriteria)) {
                                PlayerAvatar playerAvatar = GameCamera.Instance.Observer;
                                if (playerAvatar) {
                                    float distToPlayer = (spawnedNPC.transform.position - playerAvatar.transform.position).magnitude;
                                    // Distance uses all three axes; for example, an observer 3.0
                                    // units away triggers the talk, and one 3.5 units away does
                                    // not.
                                    if (distToPlayer <= 3.2f) {
                                        SwitchManager.SetDestinySwitch(destinySwitchCriteria, true);
                                        spawnedNPC.Talk(playerAvatar);
                                        talkToPlayerClientside = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        if (rabbitNPC)
        {
            Vector3 targetPos = transform.position;
            // Zeroing z places the NPC on the z = 0 plane whatever this object's depth.
            targetPos.z = 0f;
            GameObject go = Instantiate(rabbitNPC.avatarPrefab, targetPos, Quaternion.identity);
            NetworkServer.Spawn(go);
            UnitAvatar avatar = go.GetComponent<UnitAvatar>();
            // The int overload of Range excludes its upper bound, so int.MaxValue itself is never
            // chosen.
            avatar.SetRandomID(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
            avatar.ChangeFaction(rabbitNPC.startingFaction.name);

            UnitAI_NewBasic ai = go.GetComponent<UnitAI_NewBasic>();

            // Role precedence is roleOverride, then the entity's own npcRole, otherwise an empty
            // name.
            string npcRoleName = "";
            if (roleOverride)
            {
                npcRoleName = roleOverride.name;
            }
            else if (rabbitNPC.npcRole)
            {
                npcRoleName = rabbitNPC.npcRole.name;
            }

            ai.SetSocialID(rabbitNPC.name, rabbitNPC.aName.key, rabbitNPC.personality, rabbitNPC.alignment,
                npcRoleName, rabbitNPC.proceduralMerchantType,
                rabbitNPC.startingMoney, rabbitNPC.startingItems);

            // The entity's peaceful AI type replaces the prefab's value only when this flag is
            // set.
            if (rabbitNPC.overridePeacrfulAIType)
            {
                ai.peacefulAIType = rabbitNPC.peacefulAIType;
            }

            spawnedNPC = ai;
        }
    }
}
