/*
 * Passes a message unchanged to Debug.Log.
 */
using UnityEngine;

/// <summary>遊戲共用工具</summary>
public static class Gkit
{
    /// <summary>輸出Log</summary>
    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
