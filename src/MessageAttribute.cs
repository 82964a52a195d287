using System;
using UnityEngine;

/// <summary>
/// A note for the inspector, shown above the field it marks; it changes nothing at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class MessageAttribute : PropertyAttribute
{
    public readonly string message;

    public MessageAttribute(string message)
    {
        this.message = message;
    }
}
