/*
 * One camera-shake source with a position, a type, a duration and a range. Activate stores the
 * parameters and restarts the timer. A listener then calls GetOffset each frame, and that call
 * advances the timer, computes the shake offset for the type, and scales it by the listener's
 * distance. The shake ends when the timer reports done or when Deactivate is called.
 */
using System;
using UnityEngine;

public class ShakeCamera : MonoBehaviour {
	public bool IsActivated { get; private set; }
	/// <summary>
	/// Setting Velocity also updates Power to its magnitude.
	/// </summary>
	public UnityEngine.Vector2 Velocity {
		get { return _velocity; }
		set {
			_velocity = value;
			Power = _velocity.magnitude;
		}
	}
	public EShakeCameraType Type { get; private set; }
	public float Power { get; private set; }
	public float Time { get; private set; }
	public float Sensitivity { get; private set; }

	float multiplier = 1;
	Timer shakeTimer = new Timer();
	Timer continousShakeTimer = new Timer(0.03f);
	Vector2 _velocity;
	Vector2 currentShakeOffset;

	void OnDrawGizmos() {
		if (IsActivated) {
			float innerRange = 6 * Sensitivity;
			float outerRange = 16 * Sensitivity;
			
			Gizmos.color = new Color(1, 0, 0, 0.5f);
			Gizmos.DrawCube(transform.position + (Vector3)currentShakeOffset * 2f, new Vector3(0.125f, 0.125f));
			
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(transform.position, innerRange);
			
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, outerRange);
		}
	}
	
	public void Activate(Vector3 position, EShakeCameraType type, Vector2 velocity, float time, float sensitivity) {
		transform.position = position;
		Type = type;
		Velocity = velocity;
		this.multiplier = 1f;

		if (OptionsBinding.Instance != null) {
			int shakeOption = OptionsBinding.Instance.Options.GetInt("CameraShake", 3);
			// This scales with the CameraShake option, which defaults to 3. A value of 0 turns
			// shaking off, 3 gives full strength, and 6 doubles it.
			this.multiplier = shakeOption / 3.0f;
		}

		Power = velocity.magnitude;
		Time = time;
		// Sensitivity sets the range. At 1 the full-strength radius is 6 and the cutoff is 16. At
		// 0 only a listener exactly on the source is shaken.
		Sensitivity = Mathf.Clamp(sensitivity, 0f, 2f);
		
		IsActivated = true;
		
		shakeTimer.time = time;
		shakeTimer.SetTimer(0);
		
		currentShakeOffset = Vector2.zero;
	}
	
	public void Deactivate() {
		if (IsActivated) {
			IsActivated = false;
			currentShakeOffset = Vector2.zero;
		}
	}

	/// <summary>
	/// Gets the camera shake offset, attenuated by the listener's distance.
	/// </summary>
	public Vector2 GetOffset(Vector3 listenerPosition, float deltaTime) {
		if (IsActivated) {
			// On the frame the timer finishes, the offset is zeroed and that call returns zero.
			if (shakeTimer.Update(deltaTime)) {
				IsActivated = false;
				currentShakeOffset = Vector2.zero;
			}
			else {
				switch (Type) {
					case EShakeCameraType.Impact: {
						float t = shakeTimer.Ratio;
						// A damped sine. At t=0 the amplitude is 1 × Velocity, and at t=1 it has
						// decayed to 0.02. A phase of 50 radians gives about 8 swings over the
						// duration.
						currentShakeOffset = multiplier * Mathf.Pow(0.02f, t) * Mathf.Sin(t * 50) * Velocity;
						break;
					}
					case EShakeCameraType.Continous: {
						if (continousShakeTimer.Update(deltaTime)) {
							// A new random offset is picked only when the 0.03 timer reports true.
							// Between picks, the last offset is held.
							currentShakeOffset = multiplier * Power * UnityEngine.Random.insideUnitCircle;
						}

						break;
					}
					case EShakeCameraType.ContinousWithDirection: {
						if (continousShakeTimer.Update(deltaTime)) {
							currentShakeOffset = multiplier * Power * UnityEngine.Random.Range(0f, 1f) * Velocity.normalized;
						}

						break;
					}
					
					case EShakeCameraType.ImpactAmplification: {
						// This is Impact run backwards: the amplitude grows from 0.02 to full as
						// the shake ends.
						float t = 1f - shakeTimer.Ratio;
						currentShakeOffset = multiplier * Mathf.Pow(0.02f, t) * Mathf.Sin(t * 50) * Velocity;
						break;
					}
					
					default: {
						currentShakeOffset = Vector2.zero;
						break;
					}
				}
			}
			
			float innerRange = 6 * Sensitivity;
			float outerRange = 16 * Sensitivity;
			float interval = outerRange - innerRange;
			float distance = Vector2.Distance(listenerPosition, transform.position);
			
			float amplifier = 0;
			if (distance > outerRange) {
				amplifier = 0;
			}
			else if (distance <= innerRange) {
				amplifier = 1f;
			}
			else {
				// The strength falls linearly from 1 to 0.125 across the ring. With sensitivity 1
				// and distance 11: (11-6)/10 = 0.5, which gives 0.5625.
				amplifier = Mathf.Lerp(1f, 0.125f, (distance - innerRange) / interval);
			}

			return currentShakeOffset * amplifier;
		}

		return UnityEngine.Vector2.zero;
	}
}
