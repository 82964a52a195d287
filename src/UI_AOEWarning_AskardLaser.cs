/*
 * Shows a pooled ground-level warning ring. The ring fills radially from zero toward a target
 * angle at a set speed. Once the sweep reaches its target, the ring fades out over the despawn
 * timer and then returns itself to the pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AOEWarning_AskardLaser : UI_ObjectPoolable
{
	public Timer despawnTimer = new Timer(0.5f);

	public Image circleImage;

	public CanvasGroup canvasGroup;

	private float angleSpeed = 10f;

	private float targetAngle = 90f;

	private float curAngle;

	private Color defaultColor;

	public override EUIObjectPoolingParent GetParent()
	{
		return EUIObjectPoolingParent.GroundWorld;
	}

	private void Update()
	{
		if (base.IsSpawned)
		{
			curAngle = Mathf.MoveTowards(curAngle, targetAngle, angleSpeed * Time.deltaTime);
			// Fill is proportional to the angle, with 90 as a full ring: curAngle 45 gives
			// fillAmount 0.5.
			circleImage.fillAmount = 1f / 90f * curAngle;
			// Fading starts only after the sweep has reached its target. Alpha then falls as 1
			// minus the timer ratio.
			if (targetAngle - curAngle <= Mathf.Epsilon)
			{
				if (despawnTimer.Update(Time.deltaTime))
				{
					Despawn();
					return;
				}
				canvasGroup.alpha = 1f - despawnTimer.Ratio;
			}
		}
	}

	public void SetAngle(float angle, float speed)
	{
		angleSpeed = speed;
		targetAngle = angle;
	}

	public void SetColor(Color color)
	{
		defaultColor = color;
		circleImage.color = color;
	}

	public override void OnSpawn()
	{
		circleImage.fillAmount = 0f;
		canvasGroup.alpha = 1f;
		curAngle = 0f;
	}

	public void SetClockwise(bool clockwise)
	{
		circleImage.fillClockwise = clockwise;
	}

	public override void OnDespawn()
	{
	}
}
