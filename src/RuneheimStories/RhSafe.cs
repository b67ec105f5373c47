/*
 * Wraps reflection lookups so a failure logs one warning and returns a harmless fallback instead
 * of throwing. Field accessors fall back to a delegate returning a reference to a shared static
 * slot, so reads give the type's default value; method delegates fall back to null, which callers
 * must check. All warnings go through Warn, which reports each key once and stops after 300 keys;
 * Swallowed uses it to report exceptions caught elsewhere, such as Library's folder creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using HarmonyLib;

internal static class RhSafe
{
    static ManualLogSource _log;
    const int MaxReports = 300;
    /// <summary>
    /// Created on first use and named after the assembly with " (checks)" appended.
    /// </summary>
    static ManualLogSource Log => _log ?? (_log = Logger.CreateLogSource(typeof(RhSafe).Assembly.GetName().Name + " (checks)"));

    static readonly HashSet<string> _said = new HashSet<string>();

    /// <summary>
    /// The lock covers only the set, and the outer catch keeps a logging failure from reaching the
    /// caller.
    /// </summary>
    static void Warn(string key, string text)
    {
        try
        {
            lock (_said)
            {
                if (_said.Count >= MaxReports || !_said.Add(key)) return; // each problem at most once; cap so a loop can't spam
            }
            Log.LogWarning(text);
        }
        catch { }
    }

    public static void Swallowed(Exception e, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string member = "")
    {
        // Keyed by file name and line, so each catch site reports once whatever exception it sees.
        var key = Where(file, line);
        // Only the first stack line is kept, trimmed; a null exception leaves those parts empty.
        Warn("catch " + key, "Handled error in " + member + " (" + key + "): " + (e?.GetType().Name) + ": " + (e?.Message) + " " + ((e?.StackTrace?.Split('\n')[0])?.Trim() ?? ""));
    }

    static string Where(string file, int line) { return Path.GetFileName(file) + ":" + line; }

    /// <summary>
    /// Ignores the instance and returns Holder&lt;F&gt;.Value, one slot per F shared by every
    /// fallback with that F, so a write through one fallback changes what all of them read.
    /// </summary>
    static ref F Dummy<T, F>(T instance) { return ref Holder<F>.Value; }

    /// <summary>Reading a field; if it can't be read (game version changed, field renamed), returns zero/empty values instead of throwing — any branch that used it simply stays off.</summary>
    public static AccessTools.FieldRef<T, F> FieldRef<T, F>(string name,
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        try { return AccessTools.FieldRefAccess<T, F>(name); }
        catch (Exception e)
        {
            Warn("field " + typeof(T).FullName + "." + name, typeof(T).Name + "." + name + " (as " + typeof(F).Name + ") can't be read (" + Where(file, line) + "): " + e.GetBaseException().Message + ". What uses it is switched off.");
            // Cached per T and F so repeated failures return the same delegate instance.
            return Cache<T, F>.ByName ?? (Cache<T, F>.ByName = Dummy<T, F>);
        }
    }

    /// <summary>Same, given the field itself (e.g. from a type search).</summary>
    public static AccessTools.FieldRef<T, F> FieldRef<T, F>(FieldInfo field,
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        // A null field skips the try and falls through to the warning below, keyed by call site
        // since there is no name.
        try { if (field != null) return AccessTools.FieldRefAccess<T, F>(field); }
        catch (Exception e)
        {
            Warn("field " + field?.DeclaringType?.FullName + "." + field?.Name, (field?.DeclaringType?.Name) + "." + field?.Name + " can't be read (" + Where(file, line) + "): " + e.GetBaseException().Message + ". What uses it is switched off.");
            return Cache<T, F>.ByField ?? (Cache<T, F>.ByField = Dummy<T, F>);
        }
        Warn("field null " + Where(file, line), "A field looked up at " + Where(file, line) + " wasn't found. What uses it is switched off.");
        return Cache<T, F>.ByField ?? (Cache<T, F>.ByField = Dummy<T, F>);
    }

    static class Cache<T, F>
    {
        public static AccessTools.FieldRef<T, F> ByName, ByField;
    }

    static ref F DummyStatic<F>() { return ref Holder<F>.Value; }

    /// <summary>Static field; same guard.</summary>
    public static AccessTools.FieldRef<F> StaticFieldRef<F>(Type type, string name,
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
    {
        try
        {
            var f = type != null ? AccessTools.Field(type, name) : null;
            if (f != null) return AccessTools.StaticFieldRefAccess<F>(f);
            Warn("static " + type?.FullName + "." + name, (type?.Name) + "." + name + " wasn't found (" + Where(file, line) + "). What uses it is switched off.");
        }
        catch (Exception e)
        {
            Warn("static " + type?.FullName + "." + name, (type?.Name) + "." + name + " (as " + typeof(F).Name + ") can't be read (" + Where(file, line) + "): " + e.GetBaseException().Message + ". What uses it is switched off.");
        }
        // Reached both after the not-found warning and after an exception.
        return StaticCache<F>.ByName ?? (StaticCache<F>.ByName = DummyStatic<F>);
    }

    static class StaticCache<F> { public static AccessTools.FieldRef<F> ByName; }

    static class Holder<F> { public static F Value; }

    /// <summary>Calling a method as an efficient delegate; if it can't (signature changed): null, what uses it is switched off.</summary>
    public static D MethodDelegate<D>(MethodInfo method,
        [CallerFilePath] string file = "", [CallerLineNumber] int line = 0) where D : Delegate
    {
        try
        {
            // No target instance is passed; the final argument requests virtual dispatch.
            if (method != null) return AccessTools.MethodDelegate<D>(method, null, true);
            Warn("method null " + Where(file, line), "A method looked up at " + Where(file, line) + " wasn't found. What uses it is switched off.");
        }
        catch (Exception e)
        {
            Warn("method " + method?.DeclaringType?.FullName + "." + method?.Name, (method?.DeclaringType?.Name) + "." + method?.Name + " can't be called (" + Where(file, line) + "): " + e.GetBaseException().Message + ". What uses it is switched off.");
        }
        // Also returned after an exception, so callers must check for null before invoking.
        return null;
    }
}
