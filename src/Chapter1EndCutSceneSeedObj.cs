/*
 * Once Show is called, Update lowers the black box sprite's alpha toward zero at showSpeed per
 * second; nothing reverses it.
 */
using UnityEngine;

public class Chapter1EndCutSceneSeedObj : MonoBehaviour
{
    public SpriteRenderer blackBoxRenderer;
    public float showSpeed = 3f;
    private bool show;

    private void Update()
{
    if (show)
        {
            Color color = blackBoxRenderer.color;
            color.a = Mathf.MoveTowards(color.a, 0f, showSpeed * Time.deltaTime);
            blackBoxRenderer.color = color;
        }
    }

    public void Show()
    {
        show = true;
    }
}
