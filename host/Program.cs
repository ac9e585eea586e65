// The start: does the Unity player's part at launch. It calls the game's [RuntimeInitializeOnLoadMethod]
// methods, starts Steam as the platform does, loads the game's first scene (built from the game's own classes,
// see Scenes), runs the stand-in engine's frame loop, and quits through Application.Quit() so that
// Application.quitting fires. Given a scenario name, it picks that scenario in the menu as the player would
// and runs the level.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int FramesToRun = 300;
    static MetarServer metar;

    public static int Main(string[] args)
    {
        Run(args);
        return 0;
    }

    /// <summary>Starts the game (and the scenario given); unless told not to, quits when the frames have run.</summary>
    public static void Run(string[] args, bool quit = true)
    {
        Engine.Clear(true);
        var game = Assembly.Load("Game");
        Application.RunInitializeOnLoadMethods(game);
        Steamworks.SteamAPI.Init();
        // live weather comes from the METAR stand-in on this machine, never from aviationweather.gov
        metar ??= MetarServer.Start(Path.Combine(AppContext.BaseDirectory, "metar-sample.xml"));
        foreach (var address in new[] { "MetarDataAddress", "MetarDataFallbackAddress" })
            game.GetType("JalroRen.Weather.WeatherSystem")?.GetProperty(address).SetValue(null, metar.Address);
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
        Engine.RunFrames(FramesToRun);
        if (args.Length > 0)
        {
            try { Scenes.Play(args[0]); }
            catch (Exception e) { Debug.LogError("The scenario could not be picked in the menu: " + e); }
            Engine.RunFrames(FramesToRun);
        }
        if (!quit) return;
        Application.Quit();
        if (args.Length > 0 && File.Exists(LogCreator.LogPath))
        {
            var log = File.ReadAllText(LogCreator.LogPath);
            Console.WriteLine(log.Substring(log.LastIndexOf("--NEW PLAY SESSION--")));
        }
    }
}
