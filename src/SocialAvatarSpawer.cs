using Mirror;
using UnityEngine;

/// <summary>
/// Places one named character (a SocialIDEntity) in the world on the server. With spawnTime Spawn
/// it appears when the server starts; with SetRandomID it appears once the floor hands out its
/// random ID and enableSpawn is on; Manual waits for ManualSpawn. The character can start dead,
/// and the merchant type of its social ID can be overridden.
/// </summary>
public class SocialAvatarSpawer : NetworkBehaviour, IRandomID
{
    public enum ESpawnTime
    {
        Spawn = 0,
        SetRandomID,
        Manual
    }

    [Header("Social ID")]
    public SocialIDEntity socialID;
    public ESpawnTime spawnTime = ESpawnTime.Spawn;
    public bool enableSpawn = true;
    public bool startsDead;

    [Header("Merchant")]
    public bool overrideMerchantType;
    public EProceduralMerchantType merchantType;

    public UnitAI_NewBasic SpawnedCharacter { get; private set; }

    private int randomID;
    private bool randomIDSet;
    public int RandomID => randomID;

    public override void OnStartServer()
    {
        base.OnStartServer();
        if (spawnTime == ESpawnTime.Spawn)
        {
            ManualSpawn();
        }
    }

    [Server]
    public void SetRandomID(int id)
    {
        randomID = id;
        randomIDSet = true;
    }

    private void Update()
    {
        if (isServer && spawnTime == ESpawnTime.SetRandomID && randomIDSet && enableSpawn && !SpawnedCharacter)
        {
            ManualSpawn();
        }
    }

    /// <summary>
    /// Spawns the character now (server), once.
    /// </summary>
    [Server]
    public void ManualSpawn()
    {
        if (SpawnedCharacter || !socialID || !socialID.avatarPrefab)
        {
            return;
        }

        Vector3 position = transform.position;
        position.z = 0f;
        GameObject go = Instantiate(socialID.avatarPrefab, position, Quaternion.identity);
        NetworkServer.Spawn(go);

        UnitAvatar avatar = go.GetComponent<UnitAvatar>();
        avatar.SetRandomID(randomIDSet ? randomID : Random.Range(int.MinValue, int.MaxValue));
        if (socialID.startingFaction)
        {
            avatar.ChangeFaction(socialID.startingFaction.name);
        }

        UnitAI_NewBasic ai = go.GetComponent<UnitAI_NewBasic>();
        if (ai)
        {
            ai.SetSocialID(socialID.name, socialID.aName.key, socialID.personality, socialID.alignment,
                socialID.npcRole ? socialID.npcRole.name : string.Empty,
                overrideMerchantType ? merchantType : socialID.proceduralMerchantType,
                socialID.startingMoney, socialID.startingItems);
            if (socialID.overridePeacrfulAIType)
            {
                ai.peacefulAIType = socialID.peacefulAIType;
            }
        }
        SpawnedCharacter = ai;

        if (startsDead)
        {
            avatar.ForceDie();
        }
    }
}
