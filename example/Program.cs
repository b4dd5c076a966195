// The host's part, as BepInEx does it in the game: starts the game stand-in, loads both plug-ins through the
// chainloader, runs the game's frames through the main menu and the unit creator; the log is printed as it goes.
using System;
using System.IO;
using BepInEx.Bootstrap;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        // The game's start with both plug-ins loaded, run until the plug-ins' start coroutines have finished.
        public static void StartGame()
        {
            TABSGame.Boot();
            string plugins = AppContext.BaseDirectory;
            Chainloader.Start(Path.Combine(plugins, "MileRix.dll"), Path.Combine(plugins, "NorriRoLibrary.dll"));
            do PlayerLoop.Frame(); while (PlayerLoop.RunningCoroutines > 0 && Time.frameCount < 1000);
        }

        public static int Main()
        {
            StartGame();
            Console.WriteLine("== start finished after " + Time.frameCount + " frames; loading the unit creator");
            SceneManager.LoadScene("UnitCreator_GamepadUI");
            PlayerLoop.Frames(3);
            Console.WriteLine("== done after " + Time.frameCount + " frames");
            return 0;
        }
    }
}
