// Stand-in for ModThatIsNotMod, the BONEWORKS modding library that the mod is built on: pooled
// spawnables and the spawn menu, the player's head, the sfx mixer, and the BoneMenu.
using System;
using System.Collections.Generic;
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
        internal GameObject _prefab;
        internal readonly List<GameObject> _copies = new List<GameObject>();
    }

    public static class CustomItems
    {
        public static readonly Dictionary<string, Spawnable> spawnables = new Dictionary<string, Spawnable>();

        /// <summary>
        /// Category, pool mode, pool size and both flags are ignored here, unlike the library,
        /// which builds its spawnable from them; this stub makes copies on demand in SpawnFromPool,
        /// with no limit.
        /// </summary>
        public static Spawnable CreateSpawnableObject(GameObject prefab, string title, CategoryFilters category,
            PoolMode poolMode, int poolAmount, bool flagA, bool flagB)
        {
            return spawnables[title] = new Spawnable { title = title, _prefab = prefab };
        }
        public static GameObject SpawnFromPool(string title, Vector3 position, Quaternion rotation)
        {
            var spawnable = spawnables[title];
            var copy = spawnable._copies.FirstOrDefault(c => c != null && !c.activeSelf);
            if (copy == null)
                spawnable._copies.Add(copy = UnityEngine.Object.Instantiate(spawnable._prefab));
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
    }

    public static class SimplePoolManager
    {
        public static readonly Dictionary<string, SimplePool> pools = new Dictionary<string, SimplePool>();

        public static void CreatePool(GameObject prefab, string name, int size, SimplePool.PoolMode mode)
        {
            pools[name] = new SimplePool { prefab = prefab };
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
            categories.Add(new MenuCategory { name = name });
            return categories.Last();
        }
    }

    // The player uses an element (up or down): a float steps by its increment within its bounds, an enum
    // to its next or previous value, a function runs. The stand-in keeps no colour and no last flag.
    public class MenuCategory
    {
        public string name;
        public readonly Dictionary<string, Action<bool>> elements = new Dictionary<string, Action<bool>>();

        public void CreateFloatElement(string name, Color color, float startValue, Action<float> action,
            float increment, float min, float max, bool flag)
        {
            elements[name] = up => action(startValue = Math.Min(Math.Max(startValue + (up ? increment : -increment), min), max));
        }
        public void CreateEnumElement(string name, Color color, Enum startValue, Action<Enum> action)
        {
            var values = Enum.GetValues(startValue.GetType()).Cast<Enum>().ToList();
            elements[name] = up => action(startValue = values[(values.IndexOf(startValue) + (up ? 1 : values.Count - 1)) % values.Count]);
        }
        public void CreateFunctionElement(string name, Color color, Action action)
        {
            elements[name] = up => action();
        }
    }
}
