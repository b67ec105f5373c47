/*
 * Builds the mod's settings page, binding toggles, a preset choice and sliders to Plugin's config
 * entries. Most controls take a condition delegate that rereads the config each time it is called,
 * so they follow later changes: soundtrack controls depend on Enabled, playback timing on Smooth,
 * and some on two settings at once. The six song toggles are the group switches Library.Covers
 * consults.
 */
using BepInEx.Configuration;

namespace RuneheimMusic
{
    public static class MusicSettings
    {
        public static void Register(ConfigFile cfg)
        {
            var pg = RuneheimCore.RhSettings.AddPage("rm_music", "Runeheim Music", "Mods", 120);
            // Lambdas rather than captured values, so each call reads the current setting.
            System.Func<bool> on = () => Plugin.Enabled.Value;
            System.Func<bool> smooth = () => Plugin.Smooth.Value;
            // Formats seconds with at most one decimal: 4 gives "4 s", 12.5 gives "12.5 s".
            string S(float v) { return string.Format("{0:0.#} s", v); }
            pg.Info("A new soundtrack for every Valheim music slot. Valheim still decides what plays and when; your music volume slider applies as usual.");
            pg.Toggle(Plugin.Enabled, "Runeheim soundtrack", "Off: Valheim's own music.", null, false);
            // Labels use the same texts as Library.PresetFolder's folder names for the four
            // presets.
            pg.Choice(Plugin.Preset, "Soundtrack preset",
                "Runeheim II: the dark Nordic soundtrack (default). Runeheim I: the first soundtrack. Custom: your own songs in the mod's music/Custom folder, named like the Runeheim ones (meadows.mp3; meadows_2.mp3 adds another version). Valheim: the game's own music.",
                v => v == Plugin.Soundtrack.Custom ? "Custom" : v == Plugin.Soundtrack.RuneheimI ? "Runeheim I" : v == Plugin.Soundtrack.RuneheimII ? "Runeheim II" : "Valheim", null, on);
            // Level is shown as a percentage between 20 and 150.
            pg.Slider(Plugin.Level, "Soundtrack volume", null, 20f, 150f, v => string.Format("{0:0}%", v), on, true, false);
            pg.Section("Songs");
            // Each toggle corresponds to one Library.Group value in Covers.
            pg.Toggle(Plugin.GroupStory, "Menu, intro and credits", null, on, true);
            pg.Toggle(Plugin.GroupDay, "Morning and evening", null, on, true);
            pg.Toggle(Plugin.GroupBiomes, "Biomes, base and sailing", null, on, true);
            pg.Toggle(Plugin.GroupFights, "Combat and raids", null, on, true);
            pg.Toggle(Plugin.GroupPlaces, "Dungeons and places", null, on, true);
            pg.Toggle(Plugin.GroupBosses, "Bosses", null, on, true);
            pg.Toggle(Plugin.CombatMusic, "Combat music", "Plays the combat song while enemies are fighting you.", null, false);
            // Depends on CombatMusic alone, not on the soundtrack switch.
            pg.Slider(Plugin.CombatLinger, "Combat music lingers", null, 4f, 60f, S,
                () => Plugin.CombatMusic.Value, true, false);
            pg.Section("Playback");
            pg.Toggle(Plugin.Smooth, "Smooth playback", "One song at a time, every start and stop faded. Off: Valheim's own playback.", null, false);
            pg.Slider(Plugin.FadeIn, "Fade-in", null, 0.5f, 12f, S, smooth, true, false);
            pg.Slider(Plugin.CalmFade, "Calm fade-out", null, 1f, 15f, S, smooth, true, false);
            pg.Slider(Plugin.UrgentFade, "Fight fade-out", null, 0.5f, 6f, S, smooth, true, false);
            pg.Slider(Plugin.EndFade, "Ending fade", null, 0f, 15f, S, smooth, true, false);
            pg.Toggle(Plugin.LetCalmFinish, "Let calm songs finish", null, smooth, true);
            // Needs both Smooth and LetCalmFinish on.
            pg.Slider(Plugin.FinishWindow, "Finish if this close to the end", null, 10f, 180f, S, () => Plugin.Smooth.Value && Plugin.LetCalmFinish.Value, true, false);
            pg.Toggle(Plugin.Resume, "Resume interrupted songs", null, smooth, true);
            pg.Slider(Plugin.ResumeWindow, "Remember for", null, 30f, 900f, S, () => Plugin.Smooth.Value && Plugin.Resume.Value, true, false);
            // Both quiet sliders depend only on the soundtrack switch, not on Smooth.
            pg.Slider(Plugin.PauseMin, "Quiet between songs (min)", "Only with Valheim's 'Continuous music' off.", 0f, 900f, S, on, true, false);
            pg.Slider(Plugin.PauseMax, "Quiet between songs (max)", null, 0f, 1200f, S, on, true, false);
        }
    }
}
