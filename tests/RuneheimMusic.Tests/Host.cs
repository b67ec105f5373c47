using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// Library and Plugin keep static state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RuneheimMusic.Tests
{
    /// <summary>The host's part for the tests: starts the plugin as BepInEx does, makes songs as small files.</summary>
    static class Host
    {
        /// <summary>
        /// These bytes start with "ID3", which the Networking stub takes as MPEG audio, so files
        /// made from them load as songs.
        /// </summary>
        public static readonly byte[] Mp3 = { (byte)'I', (byte)'D', (byte)'3', 3, 0, 0, 0, 0, 0, 0, 0, 0 };

        public static void Start() { new UnityEngine.GameObject("BepInEx_Manager").AddComponent<Plugin>(); }

        /// <summary>A new temporary music folder holding these songs ("Runeheim II/meadows.mp3"…).</summary>
        public static string Music(params string[] songs)
        {
            // A new GUID folder for each call keeps tests apart. These folders are never deleted.
            var root = Path.Combine(Path.GetTempPath(), "rm-" + Guid.NewGuid().ToString("N"), "music");
            Directory.CreateDirectory(root);
            foreach (var s in songs)
            {
                var path = Path.Combine(root, s);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, Mp3);
            }
            return root;
        }

        /// <summary>How many warnings the logs print while the action runs.</summary>
        public static int Warnings(Action action)
        {
            var console = Console.Out;
            var text = new StringWriter();
            // The logs write to Console, so Console is redirected. The finally block restores it
            // even when the action throws.
            Console.SetOut(text);
            try { action(); }
            finally { Console.SetOut(console); }
            return Regex.Matches(text.ToString(), @"\[Warning:").Count;
        }
    }
}
