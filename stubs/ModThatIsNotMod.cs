// Stand-in for ModThatIsNotMod, the BONEWORKS modding library that the mod is built on: pooled
// spawnables and the spawn menu, the player's head, the sfx mixer, and the BoneMenu.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StressLevelZero.Data;
using StressLevelZero.Pool;
using UnityEngine;
using UnityEngine.Audio;

namespace ModThatIsNotMod
{
    public class Spawnable
    {
        public string title;
        public GameObject prefab;
        internal readonly List<GameObject> _copies = new List<GameObject>();
    }

    // The stand-in keeps neither the category, the pool mode and amount, nor the two flags.
    public static class CustomItems
    {
        public static readonly Dictionary<string, Spawnable> spawnables = new Dictionary<string, Spawnable>();

        public static Spawnable CreateSpawnableObject(GameObject prefab, string title, CategoryFilters category,
            PoolMode poolMode, int poolAmount, bool flagA, bool flagB)
        {
            return spawnables[title] = new Spawnable { title = title, prefab = prefab };
        }
        public static GameObject SpawnFromPool(string title, Vector3 position, Quaternion rotation)
        {
            var spawnable = spawnables[title];
            var copy = spawnable._copies.FirstOrDefault(c => c != null && !c.activeSelf);
            if (copy == null)
                spawnable._copies.Add(copy = UnityEngine.Object.Instantiate(spawnable.prefab));
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SetActive(true);
            return copy;
        }
    }

    public static class SpawnMenu
    {
        public static readonly List<Spawnable> items = new List<Spawnable>();

        public static void AddItem(Spawnable item) => items.Add(item);
    }

    public static class Player
    {
        // The host places the head: the scene's object named "Head".
        public static GameObject GetPlayerHead() => Engine.scene.FirstOrDefault(o => o.name == "Head");
    }

    public static class Audio
    {
        public static AudioMixerGroup sfxMixer = new AudioMixerGroup();
    }
}

namespace ModThatIsNotMod.Pooling
{
    public class SimplePool
    {
        public enum PoolMode { Return }

        public GameObject prefab;
        public int size;
    }

    public static class SimplePoolManager
    {
        public static readonly Dictionary<string, SimplePool> pools = new Dictionary<string, SimplePool>();

        public static SimplePool CreatePool(GameObject prefab, string name, int size, SimplePool.PoolMode mode)
        {
            return pools[name] = new SimplePool { prefab = prefab, size = size };
        }
    }
}

namespace ModThatIsNotMod.BoneMenu
{
    public static class MenuManager
    {
        public static readonly List<MenuCategory> categories = new List<MenuCategory>();

        public static MenuCategory CreateCategory(string name, Color color)
        {
            var category = new MenuCategory(name);
            categories.Add(category);
            return category;
        }
    }

    public class MenuCategory
    {
        public string name { get; }
        public readonly List<MenuElement> elements = new List<MenuElement>();

        internal MenuCategory(string name)
        {
            this.name = name;
        }

        // The stand-in does not keep the last flag.
        public MenuElement CreateFloatElement(string name, Color color, float startValue, Action<float> action,
            float increment, float min, float max, bool flag)
        {
            var value = startValue;
            return Add(name, Text(value), up =>
            {
                value = Math.Min(Math.Max(value + (up ? increment : -increment), min), max);
                action(value);
                return Text(value);
            });
        }
        public MenuElement CreateEnumElement(string name, Color color, Enum startValue, Action<Enum> action)
        {
            var values = Enum.GetValues(startValue.GetType());
            var index = Array.IndexOf(values, startValue);
            return Add(name, startValue.ToString(), up =>
            {
                index = (index + (up ? 1 : values.Length - 1)) % values.Length;
                action((Enum)values.GetValue(index));
                return values.GetValue(index).ToString();
            });
        }
        public MenuElement CreateFunctionElement(string name, Color color, Action action) => Add(name, "", up =>
        {
            action();
            return "";
        });

        MenuElement Add(string name, string value, Func<bool, string> use)
        {
            var element = new MenuElement(name, value, use);
            elements.Add(element);
            return element;
        }
        static string Text(float value) => value.ToString(CultureInfo.InvariantCulture);
    }

    // The player uses an element: up steps a float or an enum up, else down; a function runs either way.
    public class MenuElement
    {
        readonly Func<bool, string> _use;

        public string name { get; }
        public string value { get; private set; }

        internal MenuElement(string name, string value, Func<bool, string> use)
        {
            this.name = name;
            this.value = value;
            _use = use;
        }

        public void Use(bool up) => value = _use(up);
    }
}
