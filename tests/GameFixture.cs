using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The plug-ins keep static state as in one game session, so every test shares one game started by the
    // example's start, in a fresh temporary working directory; each test names what it adds itself.
    public sealed class GameFixture
    {
        public readonly List<string> Log = new List<string>();
        /// <summary>
        /// Each run gets its own temporary folder, so files the plug-ins write do not mix between
        /// runs.
        /// </summary>
        public readonly string WorkDir = Path.Combine(Path.GetTempPath(), "tabs-tests-" + Guid.NewGuid().ToString("N"));

        public GameFixture()
        {
            Directory.CreateDirectory(WorkDir);
            // The working directory is shared by the whole process, which is one reason the tests
            // run one at a time.
            Directory.SetCurrentDirectory(WorkDir);
            // Subscribing before the game starts captures the boot messages as well.
            Application.logMessageReceived += (text, stackTrace, type) => Log.Add(type + ": " + text);
            Example.Program.StartGame();
        }

        public bool Logged(string part) => Log.Any(line => line.Contains(part));
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
