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
        public readonly Type systemType;
        public readonly string name, version, author;

        /// <summary>
        /// The download link is dropped here; MelonLoader keeps it on the attribute.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink)
        {
            (systemType, this.name, this.version, this.author) = (type, name, version, author);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterTypeInIl2CppAttribute : Attribute { }

    public class MelonPreferences_Entry
    {
        public object BoxedValue;
    }

    public class MelonPreferences_Category
    {
        internal readonly Dictionary<string, MelonPreferences_Entry> _entries = new Dictionary<string, MelonPreferences_Entry>();

        public MelonPreferences_Entry CreateEntry<T>(string name, T value) => _entries[name] = new MelonPreferences_Entry { BoxedValue = value };
    }

    // The file holds "[Category]" lines, each followed by its "Entry: Type = value" lines.
    public static class MelonPreferences
    {
        static readonly Dictionary<string, MelonPreferences_Category> _categories = new Dictionary<string, MelonPreferences_Category>();

        public static MelonPreferences_Category GetCategory(string name) => _categories.TryGetValue(name, out var category) ? category : null;
        public static MelonPreferences_Category CreateCategory(string name) => GetCategory(name) ?? (_categories[name] = new MelonPreferences_Category());
        /// <summary>
        /// An entry missing from a known category throws KeyNotFoundException in this stub, while
        /// MelonLoader's lookup gives null.
        /// </summary>
        public static MelonPreferences_Entry GetEntry(string category, string entry) => GetCategory(category)?._entries[entry];

        public static void Load(string path)
        {
            _categories.Clear();
            if (!File.Exists(path))
                return;
            MelonPreferences_Category category = null;
            foreach (var line in File.ReadAllLines(path).Select(l => l.Split(new[] { ": ", " = " }, StringSplitOptions.None)))
            {
                if (line.Length == 1)
                    category = CreateCategory(line[0].Trim('[', ']'));
                else
                    category.CreateEntry(line[0], Convert.ChangeType(line[2], Type.GetType(line[1]), CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// Writes its own "Entry: Type = value" lines, where MelonLoader writes TOML.
        /// </summary>
        public static void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, _categories.SelectMany(c => new[] { $"[{c.Key}]" }.Concat(c.Value._entries.Select(e =>
                $"{e.Key}: {e.Value.BoxedValue.GetType()} = {Convert.ToString(e.Value.BoxedValue, CultureInfo.InvariantCulture)}"))));
        }
    }
}
