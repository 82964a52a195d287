#pragma warning disable 0108

using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using Pathfinding;
using UnityEngine;
using Random = UnityEngine.Random;

public class Unit_BabaMerchantHard : UnitAvatar
{
	public enum EState
	{
		Idle,
		BasicAttack,
        Stomp,
        RotateLaser
	}
	[SyncVar(hook = "HookStateValue")]
	public EState state ;
	/// <summary>
	/// Writes through GeneratedSyncVarSetter with dirty bit 1 and HookStateValue; assigning the
	/// state field directly would skip both, so server code always uses this property.
	/// </summary>
	public EState Networkstate { get => state; set => GeneratedSyncVarSetter(value, ref state, 1uL, HookStateValue); }
	[SyncVar]
	public bool battleMode;
	public bool NetworkbattleMode { get => battleMode; set => GeneratedSyncVarSetter(value, ref battleMode, 2uL, null); }
	public Transform itemFxPoint;

	#region View
	[Header("ItemFx")]
	public GameObject itemFxPrefab;
	#endregion
	
	
	#region BasicAttack
	[Header("BasicAttack")]
	public NewWeaponFireData basicAttackFireData;
	public Animator2D_Basic weaponAnimator;
	/// <summary>
	/// Set only by the BasicAttackWeaponOn/Off animation events, and read by the weaponAnimator
	/// transitions registered in Start.
	/// </summary>
	private bool weaponLightOn;
	/// <summary>
	/// The three Triggers are raised by HookStateValue, read as FSM criteria in
	/// SetAnimationTransition, and cleared in OnRpcCancelCurrentAction so a pending attack cannot
	/// start after a cancel.
	/// </summary>
	private Trigger basicAttackTrigger = new Trigger();
	#endregion
	
	
	#region Stomp
	[Header("Stomp")]
	public NewWeaponFireData stompFireData;
	public EventReference stompSoundEvent;
	private Trigger stompTrigger = new Trigger();
	#endregion

	#region RotateLaser
	[Header("RotateLaser")] 
	public Timer rotateLaserTimer = new Timer(4);
	public Transform laserPoint;
	public GameObject laserPrefab;
	/// <summary>
	/// Ramps up by laserSpeed per second and is capped at maxLaserSpeed; after one second at the
	/// defaults the beams turn at 17 degrees per second.
	/// </summary>
	public float currentLaserSpeed;
	public float laserSpeed = 17f;
	public float maxLaserSpeed = 120f;
	public StudioEventEmitter rotateLaserSoundEvent;
	private Trigger rotateLaserTrigger = new Trigger();
	[SyncVar(hook = "HookLaserPhase")]
	public int laserPhase = 0; //0 : Off, 1 : LaserOn
	public int NetworklaserPhase { get => laserPhase; set => GeneratedSyncVarSetter(value, ref laserPhase, 4uL, HookLaserPhase); }
	[SyncVar]
	public float laserAngle;
	public float NetworklaserAngle { get => laserAngle; set => GeneratedSyncVarSetter(value, ref laserAngle, 8uL, null); }
	private List<GameObject> lasers = new List<GameObject>();

	/// <summary>
	/// Holds targets the laser hit recently, shared by the core overlap and the five rays, so a
	/// target takes laser damage at most once until its entry is older than 0.5.
	/// </summary>
	public List<Attacked> attackedList = new List<Attacked>();

	public class Attacked
	{
		public float timer;
		public CombatBehaviour combatBehaviour;
	}

	/// <summary>
	/// The fixed buffer means OverlapCircleNonAlloc reports at most five colliders per frame; any
	/// beyond that are not damaged that frame.
	/// </summary>
	private Collider2D[] colliders = new Collider2D[5];

	#endregion
    
    
	#region Spear

	[Header("Spear")] 
	public GameObject spearBulletPrefab;
	#endregion
	
	/// <summary>
	/// Gives the weapon sprite its own two-state animator: it goes to BASICATTACK while
	/// weaponLightOn is true and back to IDLE when it turns false.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		List<FSMTransitionMetadata> basicAttackTransition = new List<FSMTransitionMetadata>();
		basicAttackTransition.Add(
			new FSMTransitionMetadata("IDLE",
				"BASICATTACK", new FSMTransitionCriteria(() =>
				{
					return weaponLightOn;
				}), false));
		basicAttackTransition.Add(
			new FSMTransitionMetadata("BASICATTACK",
				"IDLE",
				new FSMTransitionCriteria(() =>
				{
					return !weaponLightOn;
				}), true));
		weaponAnimator.SetTransition(basicAttackTransition);
	}

	protected override void Update()
	{
		base.Update();

		if (isServer)
		{
			if (state == EState.RotateLaser)
            {
                // Example with a 0.02 frame: the speed goes from 0 to 0.34, and the angle grows by
                // 0.34 × 0.02 = 0.0068 degrees.
                currentLaserSpeed += this.laserSpeed * Time.deltaTime;
                if (currentLaserSpeed > maxLaserSpeed)
                {
                    currentLaserSpeed = maxLaserSpeed;
                }
                this.NetworklaserAngle = this.laserAngle + this.currentLaserSpeed * Time.deltaTime;

                // Ending here sets laserPhase to 0 at once, so the damage block below is skipped
                // this frame, and the RPC gives steering back to clients.
                if (rotateLaserTimer.Update(Time.deltaTime))
                {
                    NetworklaserPhase = 0;
                    Networkstate = EState.Idle;
                    RpcEndRotateLaser();
                }

                if (laserPhase == 1)
                {
                    // Damages anything standing on the laser core within 0.6 of laserPoint, at
                    // half standard damage with no knockback direction.
                    int num = Physics2D.OverlapCircleNonAlloc(laserPoint.position, 0.6f, colliders);
                    for (int i = 0; i < num; i++)
                    {
                        Hitbox hitboxAttack;
                        if (colliders[i].TryGetComponent(out hitboxAttack))
                        {
                            CombatBehaviour target = hitboxAttack.GetCombatBehaviour(0);
                            if (target)
                            {
                                bool attacked = false;
                                foreach (Attacked attack in attackedList)
                                {
                                    if (attack.combatBehaviour == target)
                                    {
                                        attacked = true;
                                        break;
                                    }
                                }
                                
                                if(!attacked)
                                {
                                    DamageInstance damage = DamageInstance.GetDamage(this,"Laser",laserPoint.position, this.GetHostileFactionLayers(EDamageFromType.DirectAttack),	RequestStandardDamage()*0.5f,EDamageType.Projectile,EDamageFromType.DirectAttack, Vector2.zero, 1, 0);
                                    target.ApplyDamage(damage);
                                    attackedList.Add(new Attacked(){timer = 0, combatBehaviour = target});
                                }
                            }
                        }
                    }
                    
                    // Casts one ray per beam at 72-degree spacing, starting 1.4 out so it clears
                    // the core, up to 20 long. A ray is stopped by tiles or Topdown1F colliders,
                    // but only Topdown1F hits deal damage.
                    for (int i = 0; i < 5; i++)
                    {
                        Vector3 angleDir = BratavexUtility.GetVector3FromAngle(laserAngle + 72 * i);
                        RaycastHit2D hit = Physics2D.Raycast((Vector2)(laserPoint.position+angleDir*1.4f), angleDir, 20f, CombatManager.TileLayerMask | CombatManager.Topdown1FLayerMask);
                        if (hit)
                        {
                            if (hit.collider.gameObject.layer == CombatManager.Topdown1FLayer)
                            {
                                if (hit.collider.TryGetComponent(out Hitbox hitboxAttack))
                                {
                                    CombatBehaviour target = hitboxAttack.GetCombatBehaviour(0);
                                    if (!target)
                                    {
                                        continue;
                                    }
                                    bool attacked = false;
                                    foreach (Attacked attack in attackedList)
                                    {
                                        if (attack.combatBehaviour == target)
                                        {
                                            attacked = true;
                                            break;
                                        }
                                    }
                                
                                    if(attacked)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        DamageInstance damage = DamageInstance.GetDamage(this,"Laser",hit.point, this.GetHostileFactionLayers(EDamageFromType.DirectAttack),	RequestStandardDamage()*0.5f,EDamageType.Projectile,EDamageFromType.DirectAttack,angleDir, 1, 0);
                                        target.ApplyDamage(damage);
                                        attackedList.Add(new Attacked(){timer = 0, combatBehaviour = target});
                                    }
                                }
                            }
                            // Moves beam i to where its ray stopped; this relies on lasers holding
                            // five objects while laserPhase is 1.
                            lasers[i].transform.position = hit.point;
                        }                        
                    }
                
                }
            }

            // Walks backwards so RemoveAt does not shift an unvisited entry; this runs every
            // server frame, so entries expire even after the laser stops.
            for (int i = attackedList.Count-1; i >= 0; i--)
            {
                attackedList[i].timer += Time.deltaTime;
                if (attackedList[i].timer > 0.5f)
                {
                    attackedList.RemoveAt(i);
                }
            }
        }
		
		if (isClient)
		{
			if (lasers.Count > 0)
            {
                // With the five beams from HookLaserPhase this gives 72, matching the server's ray
                // spacing.
                float degree = 360 / lasers.Count;

                for (int i = 0; i < this.lasers.Count; i++)
                {
                    float angle = laserAngle + degree * i;
                    Vector3 angleDir = BratavexUtility.GetVector3FromAngle(angle);

                    // Places each beam 1.4 out from laserPoint and turns it to face along its own
                    // angle.
                    lasers[i].transform.position = laserPoint.position+angleDir*1.4f;
                    lasers[i].transform.rotation = Quaternion.Euler(0, 0, angle);
                }
            }
		}
	}
	
	/// <summary>
	/// Extends the base graph with non-battle idle, movement and the three attack states. Each
	/// attack leaves IDLE when its Trigger is raised. ROTATELASER_LOOP holds until the server sets
	/// state back to Idle, then plays ROTATELASER_END.
	/// </summary>
	public override List<FSMTransitionMetadata> SetAnimationTransition()
	{
		var list = base.SetAnimationTransition();
		
		// State_Idle_NonBattle_Loop
		list.Add(
			new FSMTransitionMetadata("IDLE",
				"IDLE_NONBATTLE", new FSMTransitionCriteria(() =>
				{
					return !battleMode;
				}), false));
		list.Add(
			new FSMTransitionMetadata("IDLE_NONBATTLE",
				"IDLE_STARTBATTLE",
				new FSMTransitionCriteria(() =>
				{
					return battleMode;
				}), false));
		list.Add(
			new FSMTransitionMetadata("IDLE_STARTBATTLE",
				"IDLE",
				new FSMTransitionCriteria(() =>
				{
					return true;
				}), true));
		
		// State_Idle_Move
		list.Add(
			new FSMTransitionMetadata("IDLE",
				"MOVE", new FSMTransitionCriteria(() =>
				{
					return IsInputReceived;
				}), false));
		list.Add(
			new FSMTransitionMetadata("MOVE",
				"IDLE",
				new FSMTransitionCriteria(() =>
				{
					return !IsInputReceived;
				}), false));
		
		// State_Idle_BasicAttack
		list.Add(
			new FSMTransitionMetadata("IDLE",
				"BASICATTACK", new FSMTransitionCriteria(basicAttackTrigger.IsTriggered), false));
		list.Add(
			new FSMTransitionMetadata("BASICATTACK",
				"IDLE",
				new FSMTransitionCriteria(() =>
				{
					return true;
				}), true));
		
		// State_Idle_Stomp
		list.Add(
			new FSMTransitionMetadata("IDLE",
				"STOMP", new FSMTransitionCriteria(stompTrigger.IsTriggered), false));
		list.Add(
			new FSMTransitionMetadata("STOMP",
				"IDLE",
				new FSMTransitionCriteria(() =>
				{
					return true;
				}), true));
			
		// State_Idle_RotateLaser
		list.Add(
			new FSMTransitionMetadata("IDLE",
				"ROTATELASER", new FSMTransitionCriteria(rotateLaserTrigger.IsTriggered), false));
		list.Add(
			new FSMTransitionMetadata("ROTATELASER",
				"ROTATELASER_LOOP",
				new FSMTransitionCriteria(() =>
				{
					return true;
				}), true));
		list.Add(
			new FSMTransitionMetadata("ROTATELASER_LOOP",
				"ROTATELASER_END",
				new FSMTransitionCriteria(() =>
				{
					return state == EState.Idle;
				}), false));
		list.Add(
			new FSMTransitionMetadata("ROTATELASER_END",
				"IDLE",
				new FSMTransitionCriteria(() =>
				{
					return true;
				}), true));
		return list;
	}

	/// <summary>
	/// Resets the synced values through their setters, so each peer runs the hooks; setting
	/// laserPhase to 0 removes the beams and stops the sound, and the next laser starts from angle
	/// 0.
	/// </summary>
	public override void CancelCurrentAction()
	{
		base.CancelCurrentAction();
		
		Networkstate = EState.Idle;
		rotateLaserTimer.SetTimer(0);
		NetworklaserAngle = 0;
		NetworklaserPhase = 0;
	}
	
	/// <summary>
	/// Clears the local side of a cancel. It drops pending triggers, gives steering back
	/// (RotateLaser had set it to 0), turns the weapon light off, and destroys beams and sound even
	/// if the phase hook does not run.
	/// </summary>
	protected override void OnRpcCancelCurrentAction()
	{
		base.OnRpcCancelCurrentAction();
		stompTrigger .SetValue(false);
        rotateLaserTrigger.SetValue(false);
        basicAttackTrigger.SetValue(false);

        steeringSpeed = 1;
        
        weaponLightOn = false;

        foreach (var laser in lasers)
        {
            if (laser != null)
            {
	            Destroy(laser);
            }
        }
        lasers.Clear();
        laserPoint.gameObject.SetActive(false);
        
        rotateLaserSoundEvent.Stop();
	}

	/// <summary>
	/// The beams are instantiated without a parent, so they are destroyed here or they would stay
	/// in the scene after the unit.
	/// </summary>
	protected override void OnDestroy()
    {
        base.OnDestroy();

        foreach (var laser in lasers)
        {
            if (laser != null)
            {
	            Destroy(laser);
            }
        }
        lasers.Clear();
        laserPoint.gameObject.SetActive(false);
        
        rotateLaserSoundEvent.Stop();
    }
	
	/// <summary>
	/// Raises the matching trigger; a change to Idle raises none. RotateLaser also freezes steering
	/// until RpcEndRotateLaser or a cancel sets it back to 1.
	/// </summary>
	private void HookStateValue(EState oldValue, EState newValue)
	{
		if (newValue == EState.BasicAttack)
		{
			basicAttackTrigger.SetValue(true);
		}else if (newValue == EState.Stomp)
		{
			stompTrigger.SetValue(true);
		}else if (newValue == EState.RotateLaser)
		{
			rotateLaserTrigger.SetValue(true);
			steeringSpeed = 0;
        }
	}
	
	/// <summary>
	/// Animation event: spawns the item effect from the pool at itemFxPoint with no parent.
	/// </summary>
	public void CreateItemFxAnimation()
	{
		SpriteFx.Pool.Spawn(itemFxPrefab, itemFxPoint.position, null);
	}
	
	[Server]
	public void BasicAttack()
	{
		// When no server is active, the call only logs a warning and changes nothing.
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void Unit_BabaMerchantHard::BasicAttack()' called when server was not active");
			return;
		}
		
		// Requests while another attack is running are ignored, not queued.
		if (state != EState.Idle)
			return;
		
		Networkstate = EState.BasicAttack;
	}
	
	/// <summary>
	/// Animation event: on the server, swings from the unit toward CurrentLookingPosition. endPos
	/// equals that position, and the angle only orients the swing effect.
	/// </summary>
	public void FireBasicAttackAnimation()
	{
		if (isServer)
		{
			Vector2 direction = (CurrentLookingPosition - (Vector2) transform.position);
			Vector2 startPos = transform.position;
			Vector2 endPos = ((Vector2)transform.position) + direction;
			float angle = BratavexUtility.GetAngleFromVector(direction);
			
			basicAttackFireData.CreateSwingFx(false, this.transform, startPos, new Vector3(0, 0, angle), 1, -1, 0);
			basicAttackFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false,
				this,	startPos,	endPos, 0);
		}
	}
	
	/// <summary>
	/// Returning to Idle on the server lets the next BasicAttack, Stomp or RotateLaser request go
	/// through.
	/// </summary>
	public void EndBasicAttackAnimation()
	{
		if (isServer)
		{
			Networkstate = EState.Idle;
        }
	}
	
	public void BasicAttackWeaponOn()
	{
		weaponLightOn = true;
	}
	
	public void BasicAttackWeaponOff()
	{
		weaponLightOn = false;
	}
	[Server]
	public void Stomp()
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void Unit_BabaMerchantHard::Stomp()' called when server was not active");
			return;
		}
		
		if (state != EState.Idle)
			return;
		
		Networkstate = EState.Stomp;
	}

	/// <summary>
	/// Draws a 3-long warning line toward the looking position on each peer that runs this event,
	/// when there is no CombatManager or it allows warnings for this unit.
	/// </summary>
	public void BeginStompAnimation()
	{
		if(!CombatManager.Instance  ||  CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			Vector2 direction = (CurrentLookingPosition - (Vector2) transform.position);
			AOEWarningFactory.CreateAoe_RangeAttackLine (transform.position, (Vector2)transform.position + direction.normalized * 3,
					AOEWarningFactory.HostileWarningColor, 0.5f);
		}
	}
	/// <summary>
	/// Deals the same kind of attack as the basic swing, with stompFireData and the damage name
	/// "BasicAttack". Clients also shake the camera and play the stomp sound if one is set.
	/// </summary>
	public void FireStompAnimation()
	{
		if (isServer)
		{
			Vector2 direction = (CurrentLookingPosition - (Vector2) transform.position);
			Vector2 startPos = transform.position;
			Vector2 endPos = ((Vector2)transform.position) + direction;
			float angle = BratavexUtility.GetAngleFromVector(direction);
			
			stompFireData.CreateSwingFx(false, this.transform, startPos, new Vector3(0, 0, angle), 1, -1, 0);
			stompFireData.CreateAttack(EDamageFromType.DirectAttack, RequestStandardDamage(), "BasicAttack", false,
				this,	startPos,	endPos, 0);
		}
		
		if (isClient)
		{
			GameCamera.Instance.targetTracker.CreateCameraShaking(transform.position, EShakeCameraType.Impact,
				new Vector2(0, 0.4f), 0.2f,1);
			
			// Sound
			if (!stompSoundEvent.IsNull)
			{
				RuntimeManager.PlayOneShot(stompSoundEvent, transform.position);
			}
		}
	}

	public void EndStompAnimation()
	{
		if (isServer)
		{
			Networkstate = EState.Idle;
        }
    }
	
	/// <summary>
	/// Resets the speed so the ramp starts from rest. The angle is not reset, so the beams start
	/// where the last laser stopped unless a cancel set it to 0.
	/// </summary>
	[Server]
	public void RotateLaser()
    {
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void Unit_BabaMerchantHard::RotateLaser()' called when server was not active");
			return;
		}
		
		if (state != EState.Idle)
			return;
		
		Networkstate = EState.RotateLaser;

        currentLaserSpeed = 0;
        
        RpcRotateLaser();
    }
	
	[ClientRpc]
	private void RpcRotateLaser()
	{
		if (!CombatManager.Instance  ||  CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			// 360 / 5f = 72; each warning runs from 1.4 to 10 out along a beam's starting angle.
			float degree = 360 / 5f;
			for (int i = 0; i < 5; i++)
			{
				Vector3 angleVector = BratavexUtility.GetVector3FromAngle(laserAngle + degree * i);
				AOEWarningFactory.CreateAoe_RangeAttackLine (laserPoint.position+angleVector*1.4f, laserPoint.position+angleVector*10, 
					AOEWarningFactory.HostileWarningColor, 0.6f);
			}
		
		}
	}
	
	/// <summary>
	/// Animation event: laserPhase 1 starts the damage checks in Update and, through the hook,
	/// creates the beams.
	/// </summary>
	public void FireRotateLaserAnimation()
	{
		if (isServer)
		{
			NetworklaserPhase = 1;
        }
    }
	
	[ClientRpc]
	private void RpcEndRotateLaser()
	{
        steeringSpeed = 1;
	}
	
	/// <summary>
	/// Destroys any existing beams first, so repeated phase changes never stack more than five.
	/// </summary>
	private void HookLaserPhase(int oldValue, int newValue)
	{
        foreach (var laser in lasers)
        {
            if (laser != null)
            {
	            Destroy(laser);
            }
        }
        lasers.Clear();
        if (newValue == 1)
        {
            rotateLaserSoundEvent.Play();
            for (int i = 0; i < 5; i++)
            {
                GameObject laser = Instantiate(this.laserPrefab, this.laserPoint.position, Quaternion.identity);
                lasers.Add(laser);
            }
        }
        else
        {
            rotateLaserSoundEvent.Stop();
        }
        laserPoint.gameObject.SetActive(newValue == 1);
    }
	
	/// <summary>
	/// Shows a warning line on clients, then spawns the spear on the server after 0.6 seconds along
	/// the same line.
	/// </summary>
	[Server]
	public void FireSpear(Vector3 target)
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning(
				"[Server] function 'System.Void Unit_BabaMerchantHard::FireSpear(UnityEngine.Vector3)' called when server was not active");
			return;
		}
		
		// Mathf.Sign returns 1 for zero and above, so this is -1 or 1 and picks the side the spear
		// comes from.
		var signed = Mathf.Sign(Random.Range(-1f, 1f));
		
		RpcFireSpear(target,signed);
		StartCoroutine(FireSpearCoroutine(target,signed));
	}
	[ClientRpc]
	private void RpcFireSpear(Vector3 spearTarget, float direction)
	{
		if (!CombatManager.Instance  ||  CombatManager.Instance.CheckAttackWarningVisible(this))
		{
			// Example: target (4, 2) and direction -1 give a start of (-11, 2), and the line runs
			// 30 to (19, 2).
			float xPos = spearTarget.x + direction * 15;
			
			var pos = new Vector2(xPos, spearTarget.y);
			AOEWarningFactory.CreateAoe_RangeAttackLine (pos, pos+new Vector2(-direction*30,0),
				AOEWarningFactory.HostileWarningColor, 0.6f);
		}
	}
	/// <summary>
	/// Uses the same start and end as RpcFireSpear, so the bullet follows the warned line at
	/// two-thirds standard damage as Ice.
	/// </summary>
	IEnumerator FireSpearCoroutine(Vector3 spearTarget, float direction)
	{
		yield return new WaitForSeconds(0.6f);
		
		float xPos = spearTarget.x + direction * 15;
		
		Vector2 startPos = new Vector2(xPos, spearTarget.y);
		
		Bullet.Pool.Spawn(this.spearBulletPrefab, startPos, false, 
			EDamageFromType.None,
			"Spear",
			RequestStandardDamage()*0.666f, 25, 2f, this,
			this.GetHostileFactionLayers(EDamageFromType.None), 0.5f, startPos, startPos + new Vector2(-direction*30,0), null, null, 0, 
			EDamageElementalType.Ice);
	}
}
