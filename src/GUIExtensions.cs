/*
 * Draws a sprite's region of its texture into an IMGUI rect by dividing the sprite's pixel rect by
 * the texture size to get 0–1 texture coordinates.
 */
using UnityEngine;

public static class GUIExtensions 
{
    public static void DrawSprite(Rect rect, Sprite sprite)
    {
        Rect spriteRect = sprite.rect;
        Texture2D spriteTexture = sprite.texture;
        GUI.DrawTextureWithTexCoords(rect, spriteTexture,
            new Rect(spriteRect.x / spriteTexture.width, spriteRect.y / spriteTexture.height, spriteRect.width / spriteTexture.width, spriteRect.height / spriteTexture.height));
    }
}
