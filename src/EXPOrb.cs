/*
 * An experience shrine. The server flags it used once any listed player comes within
 * playerCheckDistance, and the animator picks that up through its IDLE to USED transition.
 * CreateExp asks the server to reward the camera's observer avatar with the experience needed for
 * its next level. The reward is paid out as Exp pickups owned by that avatar, once per avatar.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

public class EXPOrb : NetworkBehaviour
{
    [SyncVar]
    public bool used;
    public Animator2D_Basic expOrbAnimator;

    public StudioEventEmitter expOrbActivateSound;
    public GameObject lightObj;

    public float playerCheckDistance = 4;

    List<UnitAvatar> userList = new List<UnitAvatar>();
    
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, playerCheckDistance);
    }

    private void Start()
    {
        // used is a SyncVar, so this transition fires on every peer once the server sets it.
        expOrbAnimator.SetTransition(new List<FSMTransitionMetadata>
        {
            new FSMTransitionMetadata("IDLE","USED", new FSMTransitionCriteria(() =>
            {
                return used;
            }), false)
        });
    }

    private void Update()
    {
        if (!isServer)
        {
            return;
        }

        if (!used)
        {
            foreach (var item in PlayerSpawner.MultiplayerList)
            {
                
                // Distance is measured in 2D, ignoring z.
                if (((Vector2)(item.transform.position - transform.position)).magnitude < playerCheckDistance)
                {
                    used = true;
                    break;
                }
            }
        }
    }

    public void CreateExp()
    {
        if(expOrbActivateSound)
            expOrbActivateSound.Play();
        lightObj.SetActive(false);

        if (isServer)
            LocalCreateExp(GameCamera.Instance.Observer);
        else
        {
            CmdCreateExp(GameCamera.Instance.Observer);
        }
    }

    [Command(requiresAuthority = false)]
    private void CmdCreateExp(UnitAvatar avatar)
    {
        LocalCreateExp(avatar);
    }

    [Server]
    private void LocalCreateExp(UnitAvatar avatar)
    {
        // userList limits the reward to once per avatar, for requests from both the host and
        // clients.
        if (userList.Contains(avatar))
            return;
        
        userList.Add(avatar);
        
        LevelController controller = avatar.GetComponent<LevelController>();
        
        bool isMaxLevel = controller.currentLevel >= LevelController.ExpTableByLevel.Length;
        
        int exp = 0;

        if (!isMaxLevel)
        {
            // Example: with table entries 300 at currentLevel - 1 and 550 at currentLevel, the
            // reward is 250; at or past the table's length it is 1000.
            exp = LevelController.ExpTableByLevel[controller.currentLevel] - LevelController.ExpTableByLevel[controller.currentLevel - 1];
        }
        else
        {
            exp = 1000;
        }
        
        

        GameObject runeFab = Resources.Load<GameObject>("Exp");
        GameObject normalFab = Resources.Load<GameObject>("ExpMini");
        // Pays out in chunks of 100: a reward of 250 gives two 100 orbs from the Exp prefab and
        // one 50 orb from ExpMini.
        for (int i = 0; i < exp; i += 100)
        {
            int diff = exp - i;

            int amount = diff >= 100 ? 100 : diff;
            
            GameObject item = Instantiate(amount >= 100 ? runeFab : normalFab, transform.position + (Vector3)Random.insideUnitCircle * 0.1f + new Vector3(0,0.125f), Quaternion.identity);
            Exp expItem = item.GetComponent<Exp>();
            // ignoreAdjustment stops Exp from dividing the amount by player count, because this
            // reward is sized for one avatar.
            expItem.ignoreAdjustment = true;
            expItem.target = avatar;
            expItem.amount = amount;
            
            NetworkServer.Spawn(item, avatar.gameObject);
            
            // Called after Spawn because it sends RpcAddPhysicalForce, which needs an object that
            // clients already have.
            expItem.AddPhysicalForce(Random.insideUnitCircle * 5.4f, Random.Range(6f, 11f));
        }
        
        
    }
    
}
