/*
 * Each test builds a new temporary music folder of tiny ID3-headed files through Host.Music,
 * points Library at it with Library.Init and a preset, and checks what the library reports: the
 * folder chosen, slots and versions, gains from levels.json, coverage, and how clips load. Loading
 * goes through the stub web request, which only checks a file's first bytes, so Host.Mp3 counts as
 * audio and other content does not.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace RuneheimMusic.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test and rebinds
        /// Plugin's settings to their defaults, undoing the Enabled and group toggles that other
        /// tests switch off.
        /// </summary>
        public LibraryTests() { Host.Start(); }

        [Fact]
        public void RuneheimIIGathersVersionsAndSkipsOtherFiles()
        {
            var music = Host.Music("Runeheim II/meadows.mp3", "Runeheim II/meadows_2.mp3", "Runeheim II/sailing.ogg",
                "Runeheim II/notes.txt", "Runeheim II/RuneheimMusic.mp3");
            Library.Init(music, Plugin.Soundtrack.RuneheimII);
            Assert.Equal(Path.Combine(music, "Runeheim II"), Library.Folder);
            // meadows and meadows_2 make one slot with two versions, and notes.txt and
            // RuneheimMusic.mp3 are left out, so two slots remain; Names also holds ocean, which
            // has no file here.
            Assert.Equal(2, Library.Count);
            Assert.Equal(new[] { "meadows", "ocean", "sailing" }, Library.Names.OrderBy(n => n));
        }

        [Fact]
        public void RuneheimIIFillsTheSlotsItLacksFromRuneheimIWithOnlyThoseGains()
        {
            var music = Host.Music("Runeheim II/meadows.mp3", "Runeheim I/meadows.mp3", "Runeheim I/boss_eikthyr.mp3");
            File.WriteAllText(Path.Combine(music, "Runeheim I", "levels.json"), "{ \"gain\": { \"meadows\": 0.5, \"boss_eikthyr\": 0.8 } }");
            Library.Init(music, Plugin.Soundtrack.RuneheimII);
            Assert.Equal(2, Library.Count);
            Assert.Equal(0.8f, Library.Gain("boss_eikthyr"));
            Assert.Equal(1f, Library.Gain("meadows"));
        }

        [Fact]
        public void PresetFolders()
        {
            var flat = Host.Music("meadows.mp3");
            Library.Init(flat, Plugin.Soundtrack.RuneheimII);
            Assert.Equal(flat, Library.Folder);
            var above = Host.Music("../menu.mp3");
            Library.Init(above, Plugin.Soundtrack.RuneheimII);
            Assert.Equal(Path.GetDirectoryName(above), Library.Folder);

            var music = Host.Music("Runeheim I/menu.mp3");
            Library.Init(music, Plugin.Soundtrack.RuneheimI);
            Assert.Equal(Path.Combine(music, "Runeheim I"), Library.Folder);
            Assert.Equal(1, Library.Count);
            Library.Init(music, Plugin.Soundtrack.Custom);
            Assert.True(Directory.Exists(Path.Combine(music, "Custom")));
            Assert.Equal(0, Library.Count);
            Library.Init(music, Plugin.Soundtrack.Vanilla);
            Assert.Null(Library.Folder);
            Assert.Equal(0, Library.Count);
        }

        [Fact]
        public void CoversWhileTheModAndTheSlotsGroupAreOn()
        {
            Library.Init(Host.Music("Runeheim II/meadows.mp3", "Runeheim II/menu.mp3", "Runeheim II/deepnorth.mp3"), Plugin.Soundtrack.RuneheimII);
            Assert.True(Library.Covers("meadows"));
            Assert.True(Library.Covers("deepnorth"));
            Assert.False(Library.Covers("swamp"));
            Plugin.GroupBiomes.Value = false;
            Assert.False(Library.Covers("meadows"));
            Assert.True(Library.Covers("menu"));
            Plugin.Enabled.Value = false;
            Assert.False(Library.Covers("menu"));
            Assert.False(Library.Covers("deepnorth"));
            Assert.True(Library.IsCalm("meadows"));
            Assert.False(Library.IsCalm("menu"));
        }

        [Fact]
        public void RerollKeepsToTheSlotsVersionsAndGainFollowsTheChosenOne()
        {
            var music = Host.Music("Runeheim II/meadows.mp3", "Runeheim II/meadows_2.mp3", "Runeheim II/menu.mp3");
            File.WriteAllText(Path.Combine(music, "Runeheim II", "levels.json"), "{\"gain\": {\"meadows_2\": 0.5}}");
            Library.Init(music, Plugin.Soundtrack.RuneheimII);
            var seen = new HashSet<string>();
            for (int i = 0; i < 40; i++)
            {
                Library.Reroll("meadows");
                // The first Get after a reroll starts the load and its result is dropped; as the
                // last test shows, a Get of a slot not yet loaded gives null and the next one
                // gives the clip.
                Library.Get("meadows");
                var name = Library.Get("meadows").name;
                Assert.Equal(name == "Runeheim meadows_2" ? 0.5f : 1f, Library.Gain("meadows"));
                seen.Add(name);
            }
            Assert.Equal(new HashSet<string> { "Runeheim meadows", "Runeheim meadows_2" }, seen);
            Assert.Equal(1f, Library.Gain("menu"));
        }

        [Fact]
        public void GetLoadsTheSongAndWarnsOnceOfAFileThatWontLoad()
        {
            var music = Host.Music("Runeheim II/meadows.mp3", "Runeheim II/menu.mp3", "Runeheim II/intro.mp3");
            File.WriteAllText(Path.Combine(music, "Runeheim II", "menu.mp3"), "not a song");
            Library.Init(music, Plugin.Soundtrack.RuneheimII);
            File.Delete(Path.Combine(music, "Runeheim II", "intro.mp3"));

            Assert.Null(Library.Get("meadows"));
            Assert.Equal("Runeheim meadows", Library.Get("meadows").name);
            // menu.mp3 holds text, so the load succeeds with no clip, and warming it twice still
            // prints one warning; intro.mp3 was deleted after Init, so its read fails outright,
            // and that also warns once.
            Assert.Equal(1, Host.Warnings(() => { Library.Warm("menu"); Library.Warm("menu"); Assert.Null(Library.Get("menu")); }));
            Assert.Equal(1, Host.Warnings(() => { Library.Warm("intro"); Assert.Null(Library.Get("intro")); }));
        }
    }
}
