/*
 * Wraps Unity logging. The Dev methods carry Conditional attributes, so calls to them are compiled
 * out unless UNITY_EDITOR or DEVELOPMENT_BUILD is defined where they are called, while Log always
 * prints.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class BratavexDebug
{
    [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
    public static void LogDev(string message)
    {
        Debug.Log(message);
    }

    [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
    public static void LogWarningDev(string message)
    {
        Debug.LogWarning(message);
    }

    [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
    public static void LogErrorDev(string message)
    {
        Debug.LogError(message);
    }

    [Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD")]
    public static void LogErrorDev(string message, Object obj)
    {
        Debug.LogError(message, obj);
    }

    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
