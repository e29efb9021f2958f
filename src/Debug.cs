/*
 * Gives static logging, assertion and line-drawing methods whose bodies are empty, so any call
 * that is compiled in returns at once with no output. Each method carries two Conditional
 * attributes, so the compiler keeps a call only when the calling code is built with UNITY_EDITOR
 * or DEVELOPMENT_BUILD defined. Otherwise it drops the call along with the evaluation of its
 * arguments. Because the class sits in the global namespace, a bare Debug in global-namespace code
 * binds here even when that file imports UnityEngine.
 */
using System;
using System.Diagnostics;

/// Debug Console, used throughout code base
/// Calls are only compiled in editor and development builds.
public class Debug
{
    /// <summary>
    /// With both attributes present, a call is kept if either symbol is defined, and the symbols
    /// checked are those of the calling code, not of this file.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void Log(object message)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void Log(object message, UnityEngine.Object context)
    {
    }

    /// <summary>
    /// When a call is removed its arguments are never evaluated, so the params array and any side
    /// effects inside it disappear as well.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogFormat(string format, params object[] args)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogWarning(object message)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogWarning(object message, UnityEngine.Object context)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogWarningFormat(string format, params object[] args)
    {
    }

    /// <summary>
    /// String building in a call such as DownloadCache's store-error message costs nothing in
    /// builds that define neither symbol.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogError(object message)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogError(object message, UnityEngine.Object context)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogErrorFormat(string message, params object[] args)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void LogException(Exception e)
    {
    }

    /// <summary>
    /// The condition is never tested here, so an assertion neither throws nor logs, even when the
    /// call is compiled in.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void Assert(bool condition)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void Assert(bool condition, object message)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void Assert(bool condition, string message, UnityEngine.Object context)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void AssertFormat(bool condition, string format, params object[] args)
    {
    }

    /// <summary>
    /// UnityEngine types are written with their full names because only System and
    /// System.Diagnostics are imported.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float duration)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float duration, bool depthTest)
    {
    }

    /// <summary>
    /// DrawRay takes a start point and a direction vector rather than an end point; like DrawLine,
    /// it draws nothing.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 dir)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 dir, UnityEngine.Color color)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 dir, UnityEngine.Color color, float duration)
    {
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    public static void DrawRay(UnityEngine.Vector3 start, UnityEngine.Vector3 dir, UnityEngine.Color color, float duration, bool depthTest)
    {
    }
}
