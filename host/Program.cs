// The start: does the engine's part for the game's scripts (see README): runs the game's
// [RuntimeInitializeOnLoadMethod] methods, then a few frames of the player loop, and prints the log.
using System;
using UnityEngine;

internal static class Program
{
    private static int Main(string[] args)
    {
        Engine.RunRuntimeInitializeMethods(System.Reflection.Assembly.Load("Game"));
        Engine.RunFrames(10);
        Console.WriteLine("Scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        return Engine.Exceptions.Count == 0 ? 0 : 1;
    }
}
