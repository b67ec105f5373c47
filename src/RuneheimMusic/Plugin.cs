/*
 * Awake binds every setting to a static field, so other classes read the settings through Plugin
 * without holding an instance, then builds the library and the settings page from them. The
 * binding has to come first: Library.Init receives Preset.Value, and the tests show Library.Covers
 * following Enabled and the song groups. The music folder is fixed once per Awake, and a later
 * change of Preset rebuilds the library from that same folder. Each Awake overwrites all the
 * static fields, so the statics describe the last plugin started.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace RuneheimMusic
{
    /// <summary>The start that BepInEx calls: binds the settings, loads the chosen soundtrack from music/ beside
    /// RuneheimMusic.dll and registers the settings page.</summary>
    [BepInPlugin("runeheim.music", "Runeheim Music", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public enum Soundtrack { RuneheimII, RuneheimI, Custom, Vanilla }

        public static Plugin Instance;
        public static ManualLogSource Log;

        /// <summary>
        /// Enabled and the six Group toggles decide whether the mod claims a slot; the tests turn
        /// Enabled off and see Library.Covers give false even for slots it has songs for.
        /// </summary>
        public static ConfigEntry<bool> Enabled, GroupStory, GroupDay, GroupBiomes, GroupFights, GroupPlaces, GroupBosses,
            CombatMusic, Smooth, LetCalmFinish, Resume;
        public static ConfigEntry<Soundtrack> Preset;
        public static ConfigEntry<float> Level, CombatLinger, FadeIn, CalmFade, UrgentFade, EndFade, FinishWindow,
            ResumeWindow, PauseMin, PauseMax;

        void Awake()
        {
            Instance = this;
            Log = Logger;
            Enabled = Config.Bind("General", "Enabled", true, "Runeheim soundtrack. Off: Valheim's own music.");
            Preset = Config.Bind("General", "Preset", Soundtrack.RuneheimII, "Soundtrack preset: Runeheim II (default), Runeheim I, Custom (the mod's music/Custom folder) or Valheim's own music.");
            Level = Config.Bind("General", "Level", 100f, "Soundtrack volume, in percent.");
            GroupStory = Config.Bind("Songs", "GroupStory", true, "Menu, intro and credits.");
            GroupDay = Config.Bind("Songs", "GroupDay", true, "Morning and evening.");
            GroupBiomes = Config.Bind("Songs", "GroupBiomes", true, "Biomes, base and sailing.");
            GroupFights = Config.Bind("Songs", "GroupFights", true, "Combat and raids.");
            GroupPlaces = Config.Bind("Songs", "GroupPlaces", true, "Dungeons and places.");
            GroupBosses = Config.Bind("Songs", "GroupBosses", true, "Bosses.");
            CombatMusic = Config.Bind("Songs", "CombatMusic", true, "Combat music: plays the combat song while enemies are fighting you.");
            CombatLinger = Config.Bind("Songs", "CombatLinger", 15f, "Combat music lingers, in seconds.");
            Smooth = Config.Bind("Playback", "Smooth", true, "Smooth playback: one song at a time, every start and stop faded. Off: Valheim's own playback.");
            FadeIn = Config.Bind("Playback", "FadeIn", 3f, "Fade-in, in seconds.");
            CalmFade = Config.Bind("Playback", "CalmFade", 6f, "Calm fade-out, in seconds.");
            UrgentFade = Config.Bind("Playback", "UrgentFade", 1.5f, "Fight fade-out, in seconds.");
            EndFade = Config.Bind("Playback", "EndFade", 5f, "Ending fade, in seconds.");
            LetCalmFinish = Config.Bind("Playback", "LetCalmFinish", true, "Let calm songs finish.");
            FinishWindow = Config.Bind("Playback", "FinishWindow", 60f, "Finish if this close to the end, in seconds.");
            Resume = Config.Bind("Playback", "Resume", true, "Resume interrupted songs.");
            ResumeWindow = Config.Bind("Playback", "ResumeWindow", 300f, "Remember for, in seconds.");
            PauseMin = Config.Bind("Playback", "PauseMin", 60f, "Quiet between songs (min), in seconds. Only with Valheim's 'Continuous music' off.");
            PauseMax = Config.Bind("Playback", "PauseMax", 180f, "Quiet between songs (max), in seconds.");

            // Assembly.Location gives the dll's own path, so the music folder moves with the dll;
            // the plugin tests place theirs under AppContext.BaseDirectory.
            var music = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "music");
            Library.Init(music, Preset.Value);
            MusicSettings.Register(Config);
            // The handler runs only when Preset takes another value, so stepping the page's preset
            // row through all four values reloads the library four times.
            Preset.SettingChanged += (s, e) => Library.Init(music, Preset.Value);
        }
    }
}
