// Stand-in for MelonLoader, the loader that hosts the mod inside BONEWORKS: the mod's base class,
// the attributes that the host finds it by, and the preferences that the host loads and saves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public Assembly Assembly => GetType().Assembly;

        public virtual void OnApplicationStart() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnSceneWasUnloaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnApplicationQuit() { }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterTypeInIl2CppAttribute : Attribute { }

    public class MelonPreferences_Entry
    {
        public object BoxedValue { get; internal set; }
    }

    public class MelonPreferences_Category
    {
        internal readonly Dictionary<string, MelonPreferences_Entry> _entries = new Dictionary<string, MelonPreferences_Entry>();

        public MelonPreferences_Entry CreateEntry<T>(string name, T value) => _entries[name] = new MelonPreferences_Entry { BoxedValue = value };
    }

    // The file holds "[Category]" lines, each followed by its "Entry = Type value" lines.
    public static class MelonPreferences
    {
        static readonly Dictionary<string, MelonPreferences_Category> _categories = new Dictionary<string, MelonPreferences_Category>();

        public static MelonPreferences_Category GetCategory(string name) => _categories.TryGetValue(name, out var category) ? category : null;
        public static MelonPreferences_Category CreateCategory(string name) => GetCategory(name) ?? (_categories[name] = new MelonPreferences_Category());
        public static MelonPreferences_Entry GetEntry(string category, string entry) => GetCategory(category)?._entries[entry];

        public static void Load(string path)
        {
            _categories.Clear();
            if (!File.Exists(path))
                return;
            MelonPreferences_Category category = null;
            foreach (var line in File.ReadAllLines(path).Where(l => l.StartsWith("[") || l.Contains(" = ")))
            {
                if (line.StartsWith("["))
                {
                    category = CreateCategory(line.Trim('[', ']'));
                    continue;
                }
                var entry = line.Split(new[] { " = " }, 2, StringSplitOptions.None);
                var value = entry[1].Split(new[] { ' ' }, 2);
                category.CreateEntry(entry[0], Convert.ChangeType(value[1], Type.GetType(value[0]), CultureInfo.InvariantCulture));
            }
        }
        public static void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, _categories.SelectMany(c => new[] { $"[{c.Key}]" }.Concat(c.Value._entries.Select(e =>
                $"{e.Key} = {e.Value.BoxedValue.GetType()} {Convert.ToString(e.Value.BoxedValue, CultureInfo.InvariantCulture)}"))));
        }
    }
}
