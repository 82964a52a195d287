/*
 * A floating chat bubble that plays an optional sound when it starts and follows its parent at a
 * fixed height each frame. It destroys itself once its timer reports completion.
 */
using UnityEngine;
using TMPro;

public class UI_ChatBubble : MonoBehaviour
{
	public TextMeshProUGUI text;
	public Timer timer = new Timer(3f);

	Transform parent;
	float height;

    public FMODUnity.EventReference chatBubbleSoundEvent;
    private void Start()
    {
        if(chatBubbleSoundEvent.IsNull == false)
        {
            FMODUnity.RuntimeManager.PlayOneShot(chatBubbleSoundEvent);
        }
    }

    private void Update()
	{
        // Without a parent, the bubble stays where it is but still times out.
        if (parent)
		    transform.position = new Vector3(parent.position.x, parent.position.y + height, parent.position.z);

		if (timer.Update(Time.deltaTime))
		{
			Destroy(gameObject);
		}
	}

	public void SetText(Transform parent, float height, string message)
	{
		this.parent = parent;
		this.height = height;
		text.text = message;

	}
}
