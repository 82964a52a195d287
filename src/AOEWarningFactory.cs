using UnityEngine;

/// <summary>
/// Spawns the area-of-effect warnings from the UI pool and sets them up in one call: the marker
/// shows for time seconds (then fades out over fadeOutTime where the marker has one) in the
/// given colour.
/// </summary>
public static class AOEWarningFactory
{
    /// <summary>Colour of warnings for attacks aimed at the players.</summary>
    public static readonly Color HostileWarningColor = new Color(1f, 0.25f, 0.25f, 1f);

    private const float DefaultFadeOutTime = 0.5f;

    /// <summary>A line warning from one point to another (projectiles, lasers).</summary>
    public static UI_AOEWarning_RangeAttackLine CreateAoe_RangeAttackLine(Vector3 from, Vector3 to, Color color, float time = 0f)
    {
        UI_AOEWarning_RangeAttackLine warning = UIManager.Pool.Spawn<UI_AOEWarning_RangeAttackLine>(from);
        warning.SetFromTo(from, to);
        warning.SetColor(color);
        warning.SetTime(time);
        return warning;
    }

    /// <summary>A circle of radius around the point to, thrown from from.</summary>
    public static UI_AOEWarning_Circle CreateAoe_Circle(Vector3 from, Vector3 to, Color color, float radius, float time)
    {
        UI_AOEWarning_Circle warning = UIManager.Pool.Spawn<UI_AOEWarning_Circle>(to);
        SetUp(warning, from, to, color, time);
        warning.SetRadius(radius);
        return warning;
    }

    /// <summary>A flattened circle (ground view) of radius around the point to, thrown from from.</summary>
    public static UI_AOEWarning_Ellipse CreateAoe_Ellipse(Vector3 from, Vector3 to, Color color, float radius, float time)
    {
        UI_AOEWarning_Ellipse warning = UIManager.Pool.Spawn<UI_AOEWarning_Ellipse>(to);
        SetUp(warning, from, to, color, time);
        warning.SetRadius(radius);
        return warning;
    }

    /// <summary>A rectangle of size around the point to, thrown from from.</summary>
    public static UI_AOEWarning_Rectangle CreateAoe_Rectangle(Vector3 from, Vector3 to, Color color, Vector2 size, float time)
    {
        UI_AOEWarning_Rectangle warning = UIManager.Pool.Spawn<UI_AOEWarning_Rectangle>(to);
        SetUp(warning, from, to, color, time);
        warning.SetSize(size);
        return warning;
    }

    /// <summary>A melee swing area of size, turned by angle (degrees), in front of position.</summary>
    public static UI_AOEWarning_MeleeAttackLine CreateAoe_MeleeAttackLine(Vector3 position, Vector2 size, float angle, float time)
    {
        return CreateAoe_MeleeAttackLine(position, size, angle, time, DefaultFadeOutTime, HostileWarningColor);
    }

    public static UI_AOEWarning_MeleeAttackLine CreateAoe_MeleeAttackLine(Vector3 position, Vector2 size, float angle, float time,
        float fadeOutTime, Color color)
    {
        UI_AOEWarning_MeleeAttackLine warning = UIManager.Pool.Spawn<UI_AOEWarning_MeleeAttackLine>(position);
        warning.SetMatrix(size, angle);
        warning.SetTime(time, fadeOutTime);
        warning.SetColor(color);
        return warning;
    }

    /// <summary>An area of size centred on position, e.g. a spin or a landing.</summary>
    public static UI_AOEWarning_MeleeAttackLine_Windmill CreateAoe_MeleeAttackLine_Windmill(Vector3 position, Vector2 size, float angle,
        float time, float fadeOutTime, Color color)
    {
        UI_AOEWarning_MeleeAttackLine_Windmill warning = UIManager.Pool.Spawn<UI_AOEWarning_MeleeAttackLine_Windmill>(position);
        warning.SetMatrix(size, angle);
        warning.SetTime(time, fadeOutTime);
        warning.SetColor(color);
        return warning;
    }

    private static void SetUp(UI_AOEWarning warning, Vector3 from, Vector3 to, Color color, float time)
    {
        warning.SetFromPosition(from);
        warning.SetToPosition(to);
        warning.SetColor(color);
        warning.SetTime(time);
    }
}
