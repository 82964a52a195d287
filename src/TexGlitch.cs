/*
 * An endless Start coroutine that, after each random wait within timeRange, jumps the offset of
 * this renderer's _UVTex texture to a random point. The material property gives this renderer its
 * own material instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class TexGlitch : MonoBehaviour
{
    private const string texName = "_UVTex";
    public Vector2 timeRange;

    public SpriteRenderer SpriteRenderer { get; set; }

    private IEnumerator Start()
    {
        SpriteRenderer = GetComponent<SpriteRenderer>();
        var tex = SpriteRenderer.material.GetTexture(texName);
        Vector2 totalSize = new Vector2(tex.width, tex.height);
        // 스프라이트 배치에 따른 범위 할당
        Vector2 unit = Vector2.one / SpriteRenderer.sprite.textureRect.size;
        Vector2 count = totalSize / SpriteRenderer.sprite.textureRect.size;

        while (true)
        {
            // Offsets span 0 up to the texture-to-sprite size ratio. A 256-pixel-wide texture with
            // a 64-pixel sprite draws 0 to 256, times 1/64, which gives 0 to 4.
            float xScroll = unit.x * Random.Range(0f, (int)SpriteRenderer.sprite.textureRect.size.x * count.x);
            float yScroll = unit.y * Random.Range(0f, (int)SpriteRenderer.sprite.textureRect.size.y * count.y);
            SpriteRenderer.material.SetTextureOffset(texName, new Vector2(xScroll, yScroll));

            yield return new WaitForSeconds(Random.Range(timeRange.x, timeRange.y));
        }
    }
}
