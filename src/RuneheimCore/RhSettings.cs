using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace RuneheimCore
{
    /// <summary>The Runeheim mods' shared settings menu: each mod adds its pages of rows to a tab.
    /// Drawing them into Valheim's own menu is the game's part; here rows are kept, shown as text and used.</summary>
    public static class RhSettings
    {
        public enum Kind { Info, Section, Toggle, Choice, Slider }

        static readonly List<Page> pages = new List<Page>();

        /// <summary>The menu's pages, by tab and order.</summary>
        public static IEnumerable<Page> Pages { get { return pages.OrderBy(p => p.Tab).ThenBy(p => p.Order); } }

        /// <summary>Adds a page to the menu, in place of one with the same id, and returns it.</summary>
        public static Page AddPage(string id, string title, string tab, int order)
        {
            // Adding an id again, as when a plugin starts again, replaces the old page and its
            // rows instead of listing the page twice.
            pages.RemoveAll(p => p.Id == id);
            var page = new Page { Id = id, Title = title, Tab = tab, Order = order };
            // Pages sorts with OrderBy, which keeps the order added among equals. So a page that
            // replaces another moves behind pages of the same tab and order.
            pages.Add(page);
            return page;
        }

        /// <summary>One line of a page, as the menu shows it and uses it.</summary>
        public class Row
        {
            public Kind Kind;
            public string Label, Tip;
            public bool Indent;
            /// <summary>
            /// Only Page's builders set these. Null means always live, no value text, and Use does
            /// nothing.
            /// </summary>
            internal Func<bool> Condition;
            internal Func<string> Text;
            internal Action<float> Change;

            /// <summary>True while its condition holds (no condition: always); else the row is greyed.</summary>
            public bool Live { get { return Condition == null || Condition(); } }

            /// <summary>The value as text: on/off, the choice's name, the slider's format; null for info and sections.</summary>
            public string Value { get { return Text == null ? null : Text(); } }

            /// <summary>Changes the setting while live: a toggle flips, a choice steps to its next value (wrapping),
            /// a slider takes value, clamped to its range.</summary>
            public void Use(float value = 0f) { if (Live && Change != null) Change(value); }
        }

        /// <summary>A page of the menu: its rows in the order added.</summary>
        public class Page
        {
            public string Id, Title, Tab;
            public int Order;
            public readonly List<Row> Rows = new List<Row>();

            void Add(Kind kind, string label, string tip, Func<bool> condition, bool indent, Func<string> text, Action<float> change)
            {
                Rows.Add(new Row { Kind = kind, Label = label, Tip = tip, Condition = condition, Indent = indent, Text = text, Change = change });
            }

            public void Info(string text) { Add(Kind.Info, text, null, null, false, null, null); }

            public void Section(string title) { Add(Kind.Section, title, null, null, false, null, null); }

            public void Toggle(ConfigEntry<bool> entry, string label, string tip, Func<bool> condition, bool indent)
            {
                // The float given to Use is ignored; a toggle always flips.
                Add(Kind.Toggle, label, tip, condition, indent, () => entry.Value ? "on" : "off", v => entry.Value = !entry.Value);
            }

            /// <summary>An enum setting: names gives a value's label; values are those offered (null: every value).</summary>
            public void Choice<T>(ConfigEntry<T> entry, string label, string tip, Func<T, string> names, T[] values, Func<bool> condition) where T : struct, Enum
            {
                // Enum.GetValues lists values by their numbers. For Soundtrack that is RuneheimII,
                // RuneheimI, Custom, Vanilla, then back to RuneheimII.
                var offered = values ?? Enum.GetValues<T>();
                // A current value not among those offered gives IndexOf -1, so the next step picks
                // offered[0]. An empty values array makes Use throw DivideByZeroException.
                Add(Kind.Choice, label, tip, condition, false, () => names(entry.Value),
                    v => entry.Value = offered[(Array.IndexOf(offered, entry.Value) + 1) % offered.Length]);
            }

            /// <summary>A number from min to max; reserved is passed and has no behaviour.</summary>
            public void Slider(ConfigEntry<float> entry, string label, string tip, float min, float max, Func<float, string> format,
                Func<bool> condition, bool indent, bool reserved)
            {
                // Only Use clamps, so Use(500) with max 150 stores 150. A value set on the entry
                // elsewhere is shown as it is.
                Add(Kind.Slider, label, tip, condition, indent, () => format(entry.Value), v => entry.Value = Math.Clamp(v, min, max));
            }
        }
    }
}
