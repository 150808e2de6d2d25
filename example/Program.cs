// The host's part, on the stand-ins in stubs/: it loads and starts the mod as MelonLoader does in
// BONEWORKS, and plays the player, one action a line on standard input (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using MelonLoader;
using ModThatIsNotMod;
using ModThatIsNotMod.BoneMenu;
using ModThatIsNotMod.Pooling;
using QUATATIX.Thrusters;
using StressLevelZero.Interaction;
using UnityEngine;

public static class Program
{
    const string PreferencesPath = "UserData/MelonPreferences.cfg";

    static MelonMod _mod;
    static GameObject _held;
    static readonly Dictionary<string, GameObject> _spawned = new Dictionary<string, GameObject>();
    static int _props;
    static string _note;

    static MenuCategory menu => MenuManager.categories.First(c => c.name == "Thrusters");

    public static void Main()
    {
        Console.Write(Start());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.Write(Do(line));
        Quit();
    }

    public static string Start()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        MelonPreferences.Load(PreferencesPath);
        var info = Assembly.Load("Thrusters").GetCustomAttribute<MelonInfoAttribute>();
        _mod = (MelonMod)Activator.CreateInstance(info.SystemType);
        _mod.OnApplicationStart();
        LoadScene();
        return $"{info.Name} {info.Version} by {info.Author}\n"
            + $"spawnables: {string.Join(", ", CustomItems.spawnables.Keys)}\n"
            + $"spawn menu: {string.Join(", ", SpawnMenu.items.Select(i => i.title))}\n"
            + $"pools: {string.Join(", ", SimplePoolManager.pools.Select(p => $"{p.Key} ({p.Value.size})"))}\n"
            + $"menu {menu.name}: {string.Join(", ", menu.elements.Select(e => e.name))}\n";
    }
    public static void Quit()
    {
        _mod.OnApplicationQuit();
        MelonPreferences.Save(PreferencesPath);
    }

    // One action of the player, then one frame: what the player sees, or one line on what was wrong.
    public static string Do(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        Engine.played.Clear();
        _note = "";
        try
        {
            Act(words[0], words.Skip(1).ToArray(), string.Join(" ", words.Skip(1)));
        }
        catch (ArgumentException e)
        {
            return e.Message + "\n";
        }
        Frame();
        return _note + Show();
    }

    static void Act(string verb, string[] args, string rest)
    {
        switch (verb)
        {
            case "prop":
                var at = Point(args);
                var prop = new GameObject("Prop" + ++_props);
                prop.transform.position = at;
                prop.AddComponent<Rigidbody>();
                prop.AddComponent<SphereCollider>().radius = 0.5f;
                break;
            case "spawn":
                if (!SpawnMenu.items.Any(i => i.title == rest))
                    throw new ArgumentException($"the spawn menu has no {rest}");
                LetGo();
                Grip(_spawned[rest] = CustomItems.SpawnFromPool(rest, new Vector3(0, 1, 0), Quaternion.identity));
                break;
            case "grip":
                if (!_spawned.TryGetValue(rest, out var item) || item == null || !item.activeSelf)
                    throw new ArgumentException($"no {rest} to grip");
                LetGo();
                Grip(item);
                break;
            case "drop":
                Events(held).DetachEvent.Invoke();
                _held = null;
                break;
            case "aim":
                var target = Point(args);
                held.transform.rotation = Quaternion.LookRotation(target - held.transform.position);
                break;
            case "press":
                Events(held).PrimaryButtonEventDown.Invoke();
                Events(held).PrimaryButtonEvent.Invoke();
                break;
            case "release":
                Events(held).PrimaryButtonEventUp.Invoke();
                break;
            case "mode":
                var modeSwitch = held.transform.Find("GRIP")?.Find("Selector_OnOff")
                    ?? throw new ArgumentException("what is held has no mode switch");
                modeSwitch.GetComponent<GripEvents>().AttachedEvent.Invoke();
                break;
            case "menu":
                var up = args.LastOrDefault() != "-";
                var name = args.LastOrDefault() == "+" || !up ? string.Join(" ", args.SkipLast(1)) : rest;
                var element = menu.elements.FirstOrDefault(e => e.name == name)
                    ?? throw new ArgumentException($"the menu has no {name}");
                element.Use(up);
                _note = $"{element.name}: {element.value}\n";
                break;
            case "head":
                Player.GetPlayerHead().transform.position = Point(args);
                break;
            case "frames":
                if (args.Length != 1 || !int.TryParse(args[0], out var frames) || frames < 1)
                    throw new ArgumentException("frames takes a count of one or more");
                for (var i = 1; i < frames; i++)
                    Frame();
                break;
            case "scene":
                _mod.OnSceneWasUnloaded(0, "Scene");
                Engine.UnloadScene();
                _spawned.Clear();
                LoadScene();
                break;
            default:
                throw new ArgumentException($"unknown command {verb}");
        }
    }

    static GameObject held => _held != null ? _held : throw new ArgumentException("nothing is held");
    static GripEvents Events(GameObject item) => (item.transform.Find("GRIP")?.Find("Eder22_gripPoint") ?? item.transform.Find("Grip")).GetComponent<GripEvents>();
    static void Grip(GameObject item)
    {
        Engine.StartPending();
        _held = item;
        Events(item).AttachedEvent.Invoke();
    }
    static void LetGo()
    {
        if (_held != null)
            Events(_held).DetachEvent.Invoke();
        _held = null;
    }
    static Vector3 Point(string[] args)
    {
        var v = args.Select(a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
        if (v.Length != 3 || v.Any(float.IsNaN))
            throw new ArgumentException("expected a point: X Y Z");
        return new Vector3(v[0], v[1], v[2]);
    }
    static void LoadScene()
    {
        new GameObject("Head").transform.position = new Vector3(0, 1.6f, 0);
        _mod.OnSceneWasLoaded(0, "Scene");
    }
    static void Frame()
    {
        Engine.RunFrame();
        _mod.OnUpdate();
    }

    static string Show()
    {
        var text = new StringBuilder();
        foreach (var o in Engine.scene.Where(o => o.activeInHierarchy && o.transform.parent == null))
        {
            text.Append($"{o.name} at {o.transform.position}");
            var mode = o.transform.Find("UI")?.Find("Text_GunMode")?.GetComponent<TextMesh>();
            if (mode != null)
                text.Append($", mode text \"{mode.text}\"");
            var thruster = o.GetComponent<Thruster>();
            if (thruster != null)
                text.Append($", facing {o.transform.forward}, force {thruster.force}, {(thruster.active ? "on" : "off")}, "
                    + $"{(thruster.selected ? "selected" : "not selected")}, ghost {Shown(o.transform.Find("GhostThruster(Clone)"))}, "
                    + $"FX {Shown(o.transform.Find("FX"))}, volume {thruster.thrusterSource.volume}, "
                    + $"joined to {o.GetComponent<ConfigurableJoint>()?.connectedBody?.name ?? "nothing"}");
            var body = o.GetComponent<Rigidbody>();
            if (body != null)
                text.Append($", velocity {body.velocity}");
            text.AppendLine();
        }
        foreach (var sound in Engine.played)
            text.AppendLine($"sound: {sound.name}");
        return text.ToString();
    }
    static string Shown(Transform part) => part.gameObject.activeSelf ? "shown" : "hidden";
}
