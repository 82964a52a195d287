/*
 * A breakable totem that alternates between waiting and firing. While idle, fireWaitingTimer runs,
 * and when it fires, firing starts. Each volley sends bulletCount bullets evenly around the
 * circle, hostile to the owner's enemies, then rotates the base angle by angleAdd until it passes
 * 360 and waiting resumes. Initialize sets owner and damage and registers the totem with an
 * Unit_OinkKing owner.
 */
using UnityEngine;
 
public class Totem_Bullet : BreakableProp
{
    public Timer bulletFireTimer = new Timer(2.5f); //发送子弹的间隔
    public CommonOverlaySprite overlaySprite;   //表示发射的倒计时
    public float damage = 10f;  //子弹的伤害
    public int bulletCount = 2; //决定发送多少组子弹
    public GameObject bulletPrefab;

    public float fireHeight = 0.25f;  // 设置发射子弹的高度

    [Header("Start Fire")]
    public Timer fireWaitingTimer = new Timer(3);   //开始发射的时间，受到伤害后开始计算这个倒计时
    public float angleAdd = 24f; //在倒计时完成后，子弹的角度增加值
    private UnitAvatar owner;
    private bool isFiring;
    private float fireAngle;

    protected override void Update()
    {
        base.Update();
        if (isFiring)
        {
            // 如果开始射击，则按间隔发射子弹
            if (bulletFireTimer.Update(Time.deltaTime))
            {
                // Each volley fires bulletCount bullets, spaced by 360/bulletCount degrees. With the
                // default of 2 this means 0 and 180 degrees.
                for(int i = 0; i < bulletCount; i ++)
                {
                    Vector3 aimVector = BratavexUtility.GetVector3FromAngle(360f / bulletCount * i + fireAngle);
                    Bullet.Pool.Spawn(bulletPrefab, transform.position, false, EDamageFromType.None, null, damage, 0, 0f, owner, owner.GetHostileFactionLayers(EDamageFromType.None),
                        fireHeight, transform.position, transform.position + aimVector, null, null, 0f, EDamageElementalType.Physical, true).ignored.Add(this);
                }
                // With angleAdd 24, the angle steps 0, 24, ... 360. The volley at 360 still fires,
                // and only 384 ends the cycle, giving 16 volleys per cycle.
                fireAngle += angleAdd;
                if(fireAngle > 360)
                {
                    isFiring = false;
                    fireAngle = 0f;
                }    
            }
        }
        else
        {
            if(fireWaitingTimer.Update(Time.deltaTime))
            {
                bulletFireTimer.Ratio = 1;
                isFiring = true;
            }
        }
        overlaySprite.ratio = isFiring ? 0: fireWaitingTimer.GetTimer() - 2;
    }   


    public void Initialize(UnitAvatar owner, float damage)
    {
        this.owner = owner;
        this.damage = damage;
        if(owner is Unit_OinkKing king)
        {
            king.AddTotem(this);
        }
    }
}
