using System;
using RuneheimCore;
using RuneheimMusic;

/// <summary>The host's part: starts the plugin as BepInEx does, prints the settings pages as the game's menu
/// would show them, then asks for each slot named on the command line as the game's music manager does.</summary>
static class Program
{
    static void Main(string[] args)
    {
        // AddComponent runs Plugin.Awake at once, so the settings, the soundtrack and the settings
        // page are all ready before the pages are printed below.
        new UnityEngine.GameObject("BepInEx_Manager").AddComponent<Plugin>();
        foreach (var page in RhSettings.Pages)
        {
            Console.WriteLine("== " + page.Tab + " / " + page.Title + " ==");
            foreach (var row in page.Rows)
                Console.WriteLine((row.Indent ? "    " : "  ") + (row.Kind == RhSettings.Kind.Section ? "-- " + row.Label + " --"
                    : row.Value == null ? row.Label : row.Label + ": " + row.Value + (row.Live ? "" : " (greyed)")));
        }
        foreach (var slot in args)
        {
            // Without Warm, the first Get of a slot gives null (see LibraryTests), so each slot is
            // warmed first.
            Library.Warm(slot);
            var clip = Library.Get(slot);
            Console.WriteLine(slot + ": covered " + Library.Covers(slot) + ", calm " + Library.IsCalm(slot) + ", "
                + (clip != null ? "plays " + clip.name : Library.Loading(slot) ? "loading" : "no song") + ", gain " + Library.Gain(slot));
        }
    }
}
