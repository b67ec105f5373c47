/*
 * Checks Plugin.Awake's wiring from outside: the soundtrack folder beside the dll, the settings
 * page it registers, the reload on a new preset, and how the page's rows read and change the
 * static settings.
 */
using System;
using System.IO;
using System.Linq;
using RuneheimCore;
using Xunit;

namespace RuneheimMusic.Tests
{
    public class PluginTests
    {
        [Fact]
        public void StartLoadsTheSoundtrackBesideTheDllRegistersThePageAndReloadsOnAnotherPreset()
        {
            // The test assembly's directory is where the plugin's dll sits, so this is the folder
            // Awake looks in; the finally removes it so later tests don't find these songs.
            var music = Path.Combine(AppContext.BaseDirectory, "music");
            Directory.CreateDirectory(Path.Combine(music, "Runeheim II"));
            File.WriteAllBytes(Path.Combine(music, "Runeheim II", "menu.mp3"), Host.Mp3);
            try
            {
                Host.Start();
                Assert.Equal(Path.Combine(music, "Runeheim II"), Library.Folder);
                Assert.Equal(1, Library.Count);
                Assert.Contains(RhSettings.Pages, p => p.Tab == "Mods" && p.Title == "Runeheim Music");

                Plugin.Preset.Value = Plugin.Soundtrack.Custom;
                Assert.Equal(Path.Combine(music, "Custom"), Library.Folder);
                Assert.Equal(0, Library.Count);
            }
            finally { Directory.Delete(music, true); }
        }

        [Fact]
        public void PageRowsChangeThePluginsSettingsAndGreyOutWhileTheModIsOff()
        {
            Host.Start();
            var page = RhSettings.Pages.Single(p => p.Id == "rm_music");
            RhSettings.Row Row(string label) { return page.Rows.Single(r => r.Label == label); }

            var preset = Row("Soundtrack preset");
            Assert.Equal("Runeheim II", preset.Value);
            preset.Use();
            Assert.Equal(Plugin.Soundtrack.RuneheimI, Plugin.Preset.Value);
            Assert.Equal("Runeheim I", preset.Value);
            // The choice row steps through all four Soundtrack values in declared order and wraps:
            // Runeheim I, Custom, Vanilla, then Runeheim II again.
            preset.Use(); preset.Use(); preset.Use();
            Assert.Equal(Plugin.Soundtrack.RuneheimII, Plugin.Preset.Value);

            var volume = Row("Soundtrack volume");
            // 500 is clamped to the slider's maximum of 150.
            volume.Use(500f);
            Assert.Equal(150f, Plugin.Level.Value);
            Assert.Equal("150%", volume.Value);

            var enabled = Row("Runeheim soundtrack");
            enabled.Use();
            Assert.False(Plugin.Enabled.Value);
            Assert.Equal("off", enabled.Value);
            var bosses = Row("Bosses");
            Assert.False(bosses.Live);
            // A greyed row ignores Use, so GroupBosses stays on; Combat music stays live, so its
            // condition doesn't follow Enabled.
            bosses.Use();
            Assert.True(Plugin.GroupBosses.Value);
            Assert.True(Row("Combat music").Live);
            enabled.Use();
            Assert.True(bosses.Live);
            bosses.Use();
            Assert.False(Plugin.GroupBosses.Value);
        }
    }
}
