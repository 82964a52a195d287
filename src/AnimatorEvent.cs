using System;

/// <summary>
/// Marks a method that an AnimationSet frame event calls by name (see Animator2D_Basic), so it
/// is not removed as unused.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = true)]
public class AnimatorEvent : Attribute
{
}
