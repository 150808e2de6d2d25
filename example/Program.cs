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
    /// <summary>
    /// Read by Start before the mod is created and written back by Main after OnApplicationQuit, so
    /// settings the mod changes during a run are kept for the next one.
    /// </summary>
    const string PreferencesPath = "UserData/MelonPreferences.cfg";

    /// <summary>
    /// Created in Start from the type named in the Thrusters assembly's MelonInfo attribute, and
    /// driven by hand through its load, update, unload and quit hooks.
    /// </summary>
    static MelonMod _mod;
    /// <summary>
    /// The item in the player's hand, or null; the held property throws ArgumentException when it
    /// is null, which Do reports as a one-line message.
    /// </summary>
    static GameObject _held;
    /// <summary>
    /// Latest item spawned for each spawn-menu title, so that grip can pick one up again by title;
    /// spawning the same title twice replaces the entry.
    /// </summary>
    static readonly Dictionary<string, GameObject> _spawned = new Dictionary<string, GameObject>();
    /// <summary>
    /// Counter behind the names Prop1, Prop2 and so on.
    /// </summary>
    static int _props;

    static MenuCategory menu => MenuManager.categories.First(c => c.name == "Thrusters");
    static GameObject held => _held != null ? _held : throw new ArgumentException("nothing is held");
    /// <summary>
    /// Looks first for GRIP/Eder22_gripPoint and falls back to a direct child named Grip, so both
    /// layouts of a held item answer the hand's events.
    /// </summary>
    static GripEvents grip => (held.transform.Find("GRIP")?.Find("Eder22_gripPoint") ?? held.transform.Find("Grip")).GetComponent<GripEvents>();

    public static void Main()
    {
        // The mod is started and its first state printed before any input is read; reading stops
        // at end of input or a line that trims to quit.
        Console.Write(Start());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.Write(Do(line));
        _mod.OnApplicationQuit();
        MelonPreferences.Save(PreferencesPath);
    }

    public static string Start()
    {
        // Invariant culture makes vectors and forces print with a dot, matching how Point parses
        // input.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        MelonPreferences.Load(PreferencesPath);
        var info = Assembly.Load("Thrusters").GetCustomAttribute<MelonInfoAttribute>();
        _mod = (MelonMod)Activator.CreateInstance(info.systemType);
        _mod.OnApplicationStart();
        LoadScene();
        return $"{info.name} {info.version} by {info.author}\nspawnables: {string.Join(", ", CustomItems.spawnables.Keys)}; "
            + $"pools: {string.Join(", ", SimplePoolManager.pools.Keys)}\nspawn menu: {string.Join(", ", SpawnMenu.items.Select(i => i.title))}; "
            + $"menu {menu.name}: {string.Join(", ", menu.elements.Keys)}\n";
    }

    // One action of the player, then one frame: what the player sees, or one line on what was wrong.
    public static string Do(string line)
    {
        // Blank input gives no arguments and an empty note, but a frame still runs and the scene
        // is still shown.
        var args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Cleared per action, so the sound lines in Show list only what this action and its frame
        // played.
        Engine.played.Clear();
        try
        {
            // rest rejoins the arguments with single spaces, so multi-word spawn titles and menu
            // entries can be named.
            var note = args.Length == 0 ? "" : Act(args[0], args.Skip(1).ToArray(), string.Join(" ", args.Skip(1)));
            Frame();
            return note + Show();
        }
        catch (ArgumentException e)
        {
            // Act throws before Frame, so a rejected action advances no frame.
            return e.Message + "\n";
        }
    }

    static string Act(string verb, string[] args, string rest)
    {
        switch (verb)
        {
            case "prop":
                // The point is parsed before the prop exists, so bad input creates nothing.
                var at = Point(args);
                var prop = new GameObject("Prop" + ++_props);
                prop.transform.position = at;
                prop.AddComponent<Rigidbody>();
                prop.AddComponent<SphereCollider>().radius = 0.5f;
                break;
            case "spawn":
                if (!SpawnMenu.items.Any(i => i.title == rest))
                    throw new ArgumentException($"the spawn menu has no {rest}");
                // A spawned item appears at (0, 1, 0) and goes straight into the hand, dropping
                // whatever was held.
                Grip(_spawned[rest] = CustomItems.SpawnFromPool(rest, new Vector3(0, 1, 0), Quaternion.identity));
                break;
            case "grip":
                Grip(_spawned.GetValueOrDefault(rest) ?? throw new ArgumentException($"no {rest} to grip"));
                break;
            case "drop":
                // The detach event fires while _held still points at the item, since grip finds
                // the grip through it.
                grip.DetachEvent.Invoke();
                _held = null;
                break;
            case "aim":
                held.transform.rotation = Quaternion.LookRotation(Point(args) - held.transform.position);
                break;
            case "press":
                // Pressing sends the down event and one held event in the same action; release
                // sends only the up event.
                grip.PrimaryButtonEventDown.Invoke();
                grip.PrimaryButtonEvent.Invoke();
                break;
            case "release":
                grip.PrimaryButtonEventUp.Invoke();
                break;
            case "mode":
                var modeSwitch = held.transform.Find("GRIP")?.Find("Selector_OnOff") ?? throw new ArgumentException("no mode switch in hand");
                modeSwitch.GetComponent<GripEvents>().AttachedEvent.Invoke();
                break;
            case "menu":
                // Trailing plus, minus and spaces are stripped to find the entry: "Thruster Force
                // -" looks up "Thruster Force" and calls it with false, any other ending with
                // true.
                var use = menu.elements.GetValueOrDefault(rest.TrimEnd('+', '-', ' ')) ?? throw new ArgumentException($"the menu has no {rest}");
                use(!rest.EndsWith("-"));
                return $"menu: Thruster Force {QUATATIX.Thrusters.Main.instance.thrusterForce}, Force Mode {QUATATIX.Thrusters.Main.instance.thrusterForceMode}\n";
            case "head":
                Player.GetPlayerHead().transform.position = Point(args);
                break;
            case "frames":
                // The loop runs one frame fewer than asked because Do runs one more after Act:
                // frames 3 gives two here plus one there.
                var frames = args.Length == 1 && int.TryParse(args[0], out var count) && count > 0 ? count : throw new ArgumentException("frames takes a count");
                for (var i = 1; i < frames; i++)
                    Frame();
                break;
            case "scene":
                // Same order as a scene change: the mod's unload hook, then the engine clears the
                // scene, then stale spawned items are forgotten and a fresh scene is loaded.
                _mod.OnSceneWasUnloaded(0, "Scene");
                Engine.UnloadScene();
                _spawned.Clear();
                LoadScene();
                break;
            default:
                throw new ArgumentException($"unknown command {verb}");
        }
        return "";
    }

    static void Grip(GameObject item)
    {
        // The previous item is released before the new one is taken, and _held is set before the
        // attach event so grip resolves to the new item.
        if (_held != null)
            grip.DetachEvent.Invoke();
        Engine.StartPending();
        _held = item;
        grip.AttachedEvent.Invoke();
    }
    static Vector3 Point(string[] args)
    {
        // Anything unparsable becomes NaN, so a bad number or a wrong count of them gives the same
        // error.
        var v = args.Select(a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
        return v.Length == 3 && !v.Any(float.IsNaN) ? new Vector3(v[0], v[1], v[2]) : throw new ArgumentException("expected a point: X Y Z");
    }
    static void LoadScene()
    {
        // A fresh head at standing height is created on every scene load, before the mod's scene
        // hook runs.
        new GameObject("Head").transform.position = new Vector3(0, 1.6f, 0);
        _mod.OnSceneWasLoaded(0, "Scene");
    }
    static void Frame()
    {
        // The engine's frame runs before the mod's update, so the mod sees this frame's physics.
        Engine.RunFrame();
        _mod.OnUpdate();
    }

    static string Show()
    {
        var text = new StringBuilder();
        // Only active root objects get a line; their children are reported through them.
        foreach (var o in Engine.scene.Where(o => o.activeInHierarchy && o.transform.parent == null))
        {
            text.Append($"{o.name} at {o.transform.position}");
            var mode = o.transform.Find("UI")?.Find("Text_GunMode")?.GetComponent<TextMesh>();
            if (mode != null)
                text.Append($", mode text \"{mode.text}\"");
            var thruster = o.GetComponent<Thruster>();
            if (thruster != null)
                text.Append($", facing {o.transform.forward}, force {thruster.force}, {(thruster.active ? "on" : "off")}, "
                    + $"{(thruster.selected ? "" : "not ")}selected, ghost {Shown(o, "GhostThruster(Clone)")}, FX {Shown(o, "FX")}, "
                    + $"volume {thruster.thrusterSource.volume}, joined to {o.GetComponent<ConfigurableJoint>()?.connectedBody?.name}");
            var body = o.GetComponent<Rigidbody>();
            if (body != null)
                text.Append($", velocity {body.velocity}");
            text.AppendLine();
        }
        return text.ToString() + string.Concat(Engine.played.Select(s => $"sound: {s.name}\n"));
    }
    /// <summary>
    /// Reports the child's own active flag, whatever its parents' state.
    /// </summary>
    static string Shown(GameObject o, string part) => o.transform.Find(part).gameObject.activeSelf ? "shown" : "hidden";
}
