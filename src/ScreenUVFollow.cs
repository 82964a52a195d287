using UnityEngine;

public class ScreenUVFollow : MonoBehaviour
{
    public Material Material { get; set; }

    // Start is called before the first frame update
    void Start()
    {
        // The shared material is changed, so every renderer using it follows this object.
        Material = GetComponent<SpriteRenderer>().sharedMaterial;
    }

    // Update is called once per frame
    public void Update()
    {
        // The offset is object position minus camera position per axis, for example 7 and 5 give 2.
        Material.SetFloat("_OffsetX", transform.position.x - Camera.main.transform.position.x);
        Material.SetFloat("_OffsetY", transform.position.y - Camera.main.transform.position.y);
    }
}
