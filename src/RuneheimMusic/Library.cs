using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

namespace RuneheimMusic
{
    /// <summary>The mod's songs, one flat folder per soundtrack, named after the music slots
    /// (menu.mp3, meadows_2.mp3…). A levels.json file gives each song's gain.
    /// Files load on demand.</summary>
    public static class Library
    {
        /// <summary>
        /// Each value maps to one settings toggle in Covers; a slot missing from Groups has no
        /// toggle and is covered whenever a file exists for it.
        /// </summary>
        public enum Group { Story, Day, Biomes, Fights, Places, Bosses }

        /// <summary>
        /// Keys use the default case-sensitive string comparer, so a slot name such as
        /// CombatEventL1 must match exactly.
        /// </summary>
        static readonly Dictionary<string, Group> Groups = new Dictionary<string, Group>
        {
            { "menu", Group.Story }, { "intro", Group.Story }, { "credits", Group.Story },
            { "morning", Group.Day }, { "evening", Group.Day },
            { "meadows", Group.Biomes }, { "blackforest", Group.Biomes }, { "swamp", Group.Biomes },
            { "mountain", Group.Biomes }, { "plains", Group.Biomes }, { "mistlands", Group.Biomes },
            { "ashlands", Group.Biomes }, { "sailing", Group.Biomes }, { "ocean", Group.Biomes },
            { "sailing_ashlands", Group.Biomes }, { "home", Group.Biomes },
            { "combat", Group.Fights }, { "CombatEventL1", Group.Fights }, { "CombatEventL2", Group.Fights },
            { "CombatEventL3", Group.Fights }, { "CombatEventL4", Group.Fights },
            { "forestcrypt", Group.Places }, { "frostcaves", Group.Places },
            { "forestcrypthildir", Group.Places }, { "frostcaveshildir", Group.Places },
            { "plainstower", Group.Places }, { "location_forest", Group.Places },
            { "location_haldor", Group.Places }, { "location_dvergrtower", Group.Places },
            { "location_dvergrexc", Group.Places }, { "location_ashlands_ruins", Group.Places },
            { "boss_eikthyr", Group.Bosses }, { "boss_gdking", Group.Bosses }, { "boss_bonemass", Group.Bosses },
            { "boss_moder", Group.Bosses }, { "boss_goblinking", Group.Bosses }, { "boss_queen", Group.Bosses },
            { "boss_queen_ambience", Group.Bosses }, { "boss_fader", Group.Bosses },
        };

        // Slots that share another slot's songs.
        static readonly Dictionary<string, string> SameAs = new Dictionary<string, string> { { "ocean", "sailing" } };

        // Songs with nothing happening.
        static readonly HashSet<string> Calm = new HashSet<string>
        {
            "morning", "evening", "meadows", "blackforest", "swamp", "mountain", "plains", "mistlands",
            "ashlands", "deepnorth", "home", "sailing", "ocean", "sailing_ashlands",
        };

        // Slot -> candidate tracks: the plain name first, then the _2.._9 versions.
        static readonly Dictionary<string, List<string>> files = new Dictionary<string, List<string>>();
        /// <summary>
        /// Slot key to the path picked for it, kept so the same version plays until Reroll changes
        /// it or Init clears it.
        /// </summary>
        static readonly Dictionary<string, string> chosen = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by full file path, not slot name; Init destroys these clips before clearing the
        /// map.
        /// </summary>
        static readonly Dictionary<string, AudioClip> loaded = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Paths with a Load coroutine in flight; Get starts a request only when Add succeeds, so a
        /// path is never requested twice at once.
        /// </summary>
        static readonly HashSet<string> loading = new HashSet<string>();
        /// <summary>
        /// Paths whose load failed; Get does not retry them until Init clears this set.
        /// </summary>
        static readonly HashSet<string> failed = new HashSet<string>();
        /// <summary>
        /// Keyed by file name without extension (meadows_2, not meadows), so each version carries
        /// its own level; a missing entry means a gain of 1.
        /// </summary>
        static readonly Dictionary<string, float> gains = new Dictionary<string, float>();

        /// <summary>
        /// Folder actually scanned; null for the game's own music, which leaves files empty so
        /// Covers rejects every slot.
        /// </summary>
        static string dir;

        /// <summary>
        /// Counts slot keys from files only; aliases such as ocean appear in Names but not here.
        /// </summary>
        public static int Count { get { return files.Count; } }
        public static string Folder { get { return dir; } }

        /// <summary>
        /// Any preset other than Vanilla, Custom and RuneheimI maps to the Runeheim II folder.
        /// </summary>
        public static string PresetFolder(Plugin.Soundtrack s)
        {
            if (s == Plugin.Soundtrack.Vanilla) return "Valheim";
            if (s == Plugin.Soundtrack.Custom) return "Custom";
            return s == Plugin.Soundtrack.RuneheimI ? "Runeheim I" : "Runeheim II";
        }

        public static void Init(string musicRoot, Plugin.Soundtrack preset)
        {
            // Clearing first lets Init run again when the preset changes, and the old clips are
            // destroyed so they are not kept alive by nothing.
            files.Clear(); chosen.Clear(); gains.Clear(); failed.Clear();
            foreach (var c in loaded.Values) if (c != null) UnityEngine.Object.Destroy(c);
            loaded.Clear();

            if (preset == Plugin.Soundtrack.Vanilla)
            {
                dir = null;
                Plugin.Log.LogInfo("Soundtrack: Valheim's own music");
                return;
            }

            dir = Path.Combine(musicRoot, PresetFolder(preset));
            // A failed creation is reported through RhSafe.Swallowed and Init carries on to the
            // existence check below.
            if (preset == Plugin.Soundtrack.Custom && !Directory.Exists(dir))
                try { Directory.CreateDirectory(dir); } catch (Exception e) { RhSafe.Swallowed(e); }
            // Runeheim II without songs in its folder: fall back to the music folder itself,
            // or the one above it (the old flat layout).
            if (!HasSongs(dir) && preset == Plugin.Soundtrack.RuneheimII)
            {
                // Tried in order: the preset folder, then musicRoot, then its parent; the first
                // with an audio file wins.
                if (HasSongs(musicRoot)) dir = musicRoot;
                else if (HasSongs(Path.GetDirectoryName(musicRoot))) dir = Path.GetDirectoryName(musicRoot);
            }
            // Also reached when a Custom folder could not be created; files stays empty, so no
            // slot is covered.
            if (!Directory.Exists(dir)) { Plugin.Log.LogWarning("No music folder at " + dir); return; }

            foreach (var path in Directory.GetFiles(dir))
            {
                var ext = Path.GetExtension(path).ToLowerInvariant();
                if (ext != ".mp3" && ext != ".ogg" && ext != ".wav") continue;
                // Files whose name starts with RuneheimMusic are never indexed as songs.
                if (Path.GetFileName(path).StartsWith("RuneheimMusic")) continue;
                var stem = Path.GetFileNameWithoutExtension(path);
                // Example: meadows_2 gives key meadows and is appended; meadows is inserted at
                // index 0; meadows_1 or song_10 do not match and stay keys of their own.
                var m = Regex.Match(stem, @"^(.+)_([2-9])$");
                var key = m.Success ? m.Groups[1].Value : stem;
                List<string> list;
                if (!files.TryGetValue(key, out list)) files[key] = list = new List<string>();
                if (m.Success) list.Add(path); else list.Insert(0, path);
            }
            // Passing null accepts every name found in the file.
            ReadLevels(Path.Combine(dir, "levels.json"), null);

            // Snapshot taken before borrowing, so the log line can report how many slots came from
            // Runeheim I.
            int before = files.Count;
            // Bosses and dungeons Runeheim II leaves to Runeheim I: fill the slots it doesn't have.
            if (preset == Plugin.Soundtrack.RuneheimII)
            {
                var one = Path.Combine(musicRoot, PresetFolder(Plugin.Soundtrack.RuneheimI));
                var added = new HashSet<string>();
                if (Directory.Exists(one))
                    foreach (var path in Directory.GetFiles(one))
                    {
                        var ext = Path.GetExtension(path).ToLowerInvariant();
                        if (ext != ".mp3" && ext != ".ogg" && ext != ".wav") continue;
                        var stem = Path.GetFileNameWithoutExtension(path);
                        // Only unnumbered files for slots the current soundtrack lacks, so a
                        // borrowed slot has a single version and Reroll leaves it alone.
                        if (Regex.IsMatch(stem, @"_[2-9]$") || files.ContainsKey(stem)) continue;
                        files[stem] = new List<string> { path };
                        added.Add(stem);
                    }
                // Restricted to the borrowed stems, so Runeheim I's levels never override gains
                // already read for same-named Runeheim II files.
                ReadLevels(Path.Combine(one, "levels.json"), added);
            }
            Plugin.Log.LogInfo(string.Format("Soundtrack '{0}': {1} songs", PresetFolder(preset), before)
                + (files.Count > before ? string.Format(", {0} more from Runeheim I", files.Count - before) : ""));
        }

        /// <summary>
        /// Returns true at the first file with an audio extension; subfolders are not searched and
        /// the RuneheimMusic prefix rule does not apply here.
        /// </summary>
        static bool HasSongs(string d)
        {
            if (!Directory.Exists(d)) return false;
            foreach (var f in Directory.GetFiles(d))
            {
                var e = Path.GetExtension(f).ToLowerInvariant();
                if (e == ".mp3" || e == ".ogg" || e == ".wav") return true;
            }
            return false;
        }

        /// <summary>Picks another version of the song at random if there is one.</summary>
        public static void Reroll(string name)
        {
            // Aliases resolve through FileKey; with fewer than two versions there is nothing to
            // pick, and the new pick may equal the current one.
            var key = FileKey(name);
            List<string> list;
            if (key == null || !files.TryGetValue(key, out list) || list.Count < 2) return;
            chosen[key] = list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>The version to play: last one played, else (re)rolled.</summary>
        static string PathOf(string key)
        {
            List<string> list;
            if (!files.TryGetValue(key, out list) || list.Count == 0) return null;
            string p;
            // Rolls when no pick exists yet or the stored path is no longer in the list;
            // Random.Range with ints excludes the upper bound, so the index stays below Count.
            if (!chosen.TryGetValue(key, out p) || !list.Contains(p))
                chosen[key] = p = list[UnityEngine.Random.Range(0, list.Count)];
            return p;
        }

        /// <summary>Reads each track's gain from levels.json. Only those in `only` (when given)
        /// so soundtracks never adjust each other.</summary>
        static void ReadLevels(string path, HashSet<string> only)
        {
            if (!File.Exists(path)) return;
            try
            {
                var raw = File.ReadAllText(path);
                // Only text after the first "gain" key is scanned, and every "name": number pair
                // there is taken; {"gain": {"meadows": 0.8}} stores 0.8 under meadows.
                int i = raw.IndexOf("\"gain\"");
                if (i < 0) return;
                // The number pattern has no sign, so negative values never match; the invariant
                // culture keeps 0.8 from being misread where commas are decimal separators, and a
                // malformed number such as 1.2.3 throws to the catch, keeping the pairs already
                // stored.
                foreach (Match m in Regex.Matches(raw.Substring(i), "\"([^\"]+)\"\\s*:\\s*([0-9.]+)"))
                    if (only == null || only.Contains(m.Groups[1].Value))
                        gains[m.Groups[1].Value] = float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) { Plugin.Log.LogWarning("levels.json: " + e.Message); }
        }

        /// <summary>
        /// Checks the raw slot name, not its alias target, which is why ocean is listed itself.
        /// </summary>
        public static bool IsCalm(string name) { return name != null && Calm.Contains(name); }

        public static IEnumerable<string> Names
        {
            get
            {
                foreach (var k in files.Keys) yield return k;
                // An alias is listed only when its target slot has files: sailing present also
                // yields ocean.
                foreach (var s in SameAs)
                    if (files.ContainsKey(s.Value)) yield return s.Key;
            }
        }

        static string FileKey(string name)
        {
            string same;
            // Null passes through unchanged; names without an alias map to themselves.
            return name != null && SameAs.TryGetValue(name, out same) ? same : name;
        }

        /// <summary>True if the mod has a song for this slot and its group is switched on.</summary>
        public static bool Covers(string name)
        {
            // Files are checked under the alias target but the group under the name as given, so
            // ocean uses its own Biomes entry.
            if (!Plugin.Enabled.Value || name == null || !files.ContainsKey(FileKey(name))) return false;
            Group g;
            if (!Groups.TryGetValue(name, out g)) return true;
            switch (g)
            {
                case Group.Story: return Plugin.GroupStory.Value;
                case Group.Day: return Plugin.GroupDay.Value;
                case Group.Biomes: return Plugin.GroupBiomes.Value;
                case Group.Fights: return Plugin.GroupFights.Value;
                case Group.Places: return Plugin.GroupPlaces.Value;
                default: return Plugin.GroupBosses.Value;
            }
        }

        public static float Gain(string name)
        {
            float g;
            // A null name becomes the empty key, which has no files, so the gain is 1; a first
            // call rolls and stores a version, which Get will then play.
            var p = PathOf(FileKey(name) ?? "");
            return p != null && gains.TryGetValue(Path.GetFileNameWithoutExtension(p), out g) ? g : 1f;
        }

        /// <summary>The version to play: loaded earlier, else starts loading it (null until ready).</summary>
        public static AudioClip Get(string name)
        {
            var key = FileKey(name);
            if (key == null || !Covers(name)) return null;
            var p = PathOf(key);
            if (p == null) return null;
            AudioClip clip;
            // Unity's null check treats a destroyed clip as missing, so a destroyed clip falls
            // through and is loaded again.
            if (loaded.TryGetValue(p, out clip) && clip != null) return clip;
            // The first call returns null; callers ask again later to get the clip once the
            // coroutine on the plugin instance has stored it.
            if (!failed.Contains(p) && loading.Add(p))
                Plugin.Instance.StartCoroutine(Load(p, p));
            return null;
        }

        /// <summary>
        /// Like Gain, this may roll and store a version for the slot.
        /// </summary>
        public static bool Loading(string name) { var p = PathOf(FileKey(name) ?? ""); return p != null && loading.Contains(p); }

        /// <summary>Starts loading a song ahead of time.</summary>
        public static void Warm(string name) { if (Covers(name)) Get(name); }

        /// <summary>
        /// key is the entry used in loading, failed and loaded; Get passes the path for both
        /// arguments.
        /// </summary>
        static IEnumerator Load(string key, string path)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            // Any other extension is read as MPEG; Init only indexes the three listed.
            var type = ext == ".ogg" ? AudioType.OGGVORBIS : ext == ".wav" ? AudioType.WAV : AudioType.MPEG;
            using (var req = UnityWebRequestMultimedia.GetAudioClip(new Uri(path).AbsoluteUri, type))
            {
                var handler = (DownloadHandlerAudioClip)req.downloadHandler;
                // Keeps the clip compressed in memory, and with streaming off the whole file is
                // read before the clip exists.
                handler.compressed = true;
                handler.streamAudio = false;
                yield return req.SendWebRequest();
                // Removed before the result checks, so success and failure both clear the
                // in-flight mark and the next Get sees loaded or failed.
                loading.Remove(key);
                if (req.result != UnityWebRequest.Result.Success)
                {
                    failed.Add(key);
                    Plugin.Log.LogWarning("Couldn't load " + path + ": " + req.error);
                    yield break;
                }
                var clip = handler.audioClip;
                if (clip == null)
                {
                    failed.Add(key);
                    Plugin.Log.LogWarning("Couldn't read " + path);
                    yield break;
                }
                // Named after the file, such as Runeheim meadows_2.
                clip.name = "Runeheim " + Path.GetFileNameWithoutExtension(key);
                loaded[key] = clip;
            }
        }
    }
}
