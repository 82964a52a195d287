/*
 * Pulses the object's x/y scale around 1 with a sine wave: angle advances speed degrees per second
 * in scaled or unscaled time, and scale becomes 1 + sin(angle)·scale, weighted per axis. Loop
 * repeats, One stops after 360° and Half after 180°. A finished cycle either disables the
 * component or, with useOnEnableReset, sets end, which OnEnable or Activate clears.
 */
using UnityEngine;

public class AutoSinScaler : MonoBehaviour
{
    public enum ELoopType
    {
        Loop,
        One,
        Half
    }

    public ELoopType loopType;
    public float speed = 360f;
    public float scale = 1 / 16f;
    [Header("Options")]
    public bool ignoreTimeScale;
    public bool useOnEnableReset;
    float defaultXScale = 1f;
    float defaultYScale = 1f;

    public float xScale = 1;
    public float yScale = 1;

    private float angle;
    private bool end = false;

    private Transform target;

    void Awake()
    {
        target = GetComponent<Transform>();
        // The captured scale is used only by the OnEnable reset; Update's formula is centred on 1,
        // not on it.
        defaultXScale = target.localScale.x;
        defaultYScale = target.localScale.y;
    }

    private void OnEnable()
    {
        angle = 0f;

        if (useOnEnableReset)
        {
            target.localScale = new Vector3(defaultXScale, defaultYScale, 1f);
            end = false;
        }
    }

    void Update()
    {
        // With useOnEnableReset a finished cycle stays idle until OnEnable or Activate clears end.
        if (target == null || (useOnEnableReset && end)) return;

        angle += (ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) * speed;

        // E.g. with speed 360 and Half, the cycle ends once angle passes 180, about half a second
        // in.
        if (angle > (loopType == ELoopType.Half ? 180f : 360f))
        {
            if (loopType == ELoopType.Loop)
            {
                angle -= 360f;
            }
            else if (loopType == ELoopType.One && angle >= 360f)
            {
                // Resetting to 0 makes the final write below sin(0), leaving both axes at exactly
                // 1.
                angle = 0f;
                if (useOnEnableReset)
                {
                    end = true;
                }
                else
                {
                    enabled = false;
                }
            }
            else if (loopType == ELoopType.Half && angle >= 180f)
            {
                angle = 0f;
                if (useOnEnableReset)
                {
                    end = true;
                }
                else
                {
                    enabled = false;
                }
            }
        }

        float scaleValue = Mathf.Sin(angle * Mathf.Deg2Rad) * scale;
        // E.g. scale 1/16, angle 90 and xScale 1 give x = 1.0625; z is always 1.
        target.localScale = new Vector3(1f + scaleValue * xScale, 1f + scaleValue * yScale, 1f);
    }

    public void Activate()
    {
        enabled = true;
        angle = 0f;
        end = false;
    }
}
