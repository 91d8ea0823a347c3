using UnityEngine;

/// <summary>The game's log: messages, warnings and errors go to the Unity console.</summary>
public static class Logger
{
    public static void Message(object message)
    {
        Debug.Log(message);
    }

    public static void Warning(string message)
    {
        Debug.LogWarning(message);
    }

    public static void Error(string message, object context = null)
    {
        Debug.LogError(context == null ? message : message + " (" + context + ")");
    }
}
