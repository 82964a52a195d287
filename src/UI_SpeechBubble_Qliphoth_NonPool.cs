/*
 * Adds fading black shadow copies of the frame image that drift outward from a bubble that
 * otherwise behaves like the non-pooled one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_SpeechBubble_Qliphoth_NonPool : UI_SpeechBubble_NonPool
{
    [Header("Qliphoth")]
    public Image frameImage;

    public RectTransform shadowRoot;

    public Timer createShadowInterval = new Timer(0.25f);

    public float shadowMovementSpeed = 100f;

    private List<Image> createdShadowImages = new List<Image>();

    private Dictionary<Image, Vector2> createdShadowMovements = new Dictionary<Image, Vector2>();

    protected override void LateUpdate()
    {
        base.LateUpdate();
        if (createShadowInterval.Update(Time.deltaTime))
        {
            Image image = Object.Instantiate(frameImage, shadowRoot);
            image.color = Color.black;
            createdShadowImages.Add(image);
            // Each clone gets a random unit direction, kept against that image until the clone is
            // removed.
            createdShadowMovements.Add(image, Random.insideUnitCircle.normalized);
        }
        for (int i = 0; i < createdShadowImages.Count; i++)
        {
            Image image2 = createdShadowImages[i];
            Color color = image2.color;
            // Alpha loses a fraction of 2 times deltaTime each frame, and movement is scaled by
            // alpha, so shadows slow as they fade.
            color.a = Mathf.Lerp(color.a, 0f, Time.deltaTime * 2f);
            image2.color = color;
            float num = image2.color.a;
            image2.rectTransform.anchoredPosition += createdShadowMovements[image2] * Time.deltaTime * shadowMovementSpeed * num;
            // The lerp never reaches exactly zero as a float, so removal waits until alpha rounds
            // to byte 0; i-- then revisits the slot the next item shifted into.
            if (((Color32)color).a == 0)
            {
                createdShadowImages.Remove(image2);
                createdShadowMovements.Remove(image2);
                Object.Destroy(image2.gameObject);
                i--;
            }
        }
    }
}
