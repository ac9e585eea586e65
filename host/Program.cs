// The start: does the Unity player's part at launch. It calls the game's [RuntimeInitializeOnLoadMethod]
// methods, creates the objects of the game's first scene from the game's own classes, runs the stand-in
// engine's frame loop, and quits through Application.Quit() so that Application.quitting fires.
using System;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static int FramesToRun = 300;

    public static int Main(string[] args)
    {
        Run(args);
        return 0;
    }

    public static void Run(string[] args)
    {
        var game = Assembly.Load("Game");
        Application.RunInitializeOnLoadMethods(game);
        Engine.RunFrames(FramesToRun);
        Application.Quit();
    }
}
