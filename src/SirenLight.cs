/*
 * Lever power switches every listed light on or off, playing the sound on each change in either
 * direction.
 */
using UnityEngine;

public class SirenLight : MonoBehaviour, IPower
{
	public GameObject[]					lights				= new GameObject[0];
	public FMODUnity.StudioEventEmitter	activeSoundEvent;
	
	public void SetPowerByLever(bool value)
	{
		if(activeSoundEvent)
		{
			activeSoundEvent.Play();
		}
		foreach(GameObject light in lights)
		{
			light.SetActive(value);
		}
	}
}
