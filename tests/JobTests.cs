// One test a job of the mod, played through the example host on a mod started once; then
// the rules that the jobs rest on. Each test begins on a new scene with no thruster.
using System.Diagnostics;
using System.IO;
using System.Linq;
using ModThatIsNotMod;
using ModThatIsNotMod.BoneMenu;
using ModThatIsNotMod.Pooling;
using QUATATIX.Thrusters;
using UnityEngine;
using Xunit;

public class Host
{
    /// <summary>
    /// xUnit builds this fixture once for the "mod" collection, so the mod is started a single time
    /// and every test shares its state.
    /// </summary>
    public readonly string started = Program.Start();
}

[CollectionDefinition("mod")]
public class ModCollection : ICollectionFixture<Host> { }

[Collection("mod")]
public class JobTests
{
    readonly Host _host;

    public JobTests(Host host)
    {
        _host = host;
        // xUnit builds a new JobTests for each test, so this runs before each test: it deletes
        // every thruster and sets up the scene again.
        Do("menu Delete All Thrusters", "scene");
    }

    static Main mod => Main.instance;
    static Thruster[] thrusters => Object.FindObjectsOfType<Thruster>();
    /// <summary>
    /// A gun's ghost has no parent, while a thruster's ghost sits under the thruster, so this
    /// checks only the ghost on the gun.
    /// </summary>
    static bool GunGhost() => Engine.scene.Any(o => o.name == "GhostThruster(Clone)" && o.transform.parent == null && o.activeSelf);
    static bool Shown(Thruster thruster, string part) => thruster.transform.Find(part).gameObject.activeSelf;
    static bool Played(string sound) => Engine.played.Any(s => s.name == sound);
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"{actual}");
    static void Do(params string[] lines) => lines.ToList().ForEach(line => Program.Do(line));
    static Thruster AttachAndSelect()
    {
        // A prop is placed at (0, 1, 3) and the gun attaches a thruster to it. "mode" then moves
        // the gun from Spawner to Selector, and the second press selects that thruster.
        Do("prop 0 1 3", "spawn Thruster Spawner", "press", "mode", "press");
        return Assert.Single(thrusters);
    }

    [Fact]
    public void Load()
    {
        Assert.StartsWith("Thrusters 1.0.0 by Sample Mod Works", _host.started);
        Assert.Equal(new[] { "Thruster", "Thruster Spawner", "Thruster Activator", "Thruster Selector", "Spawn Sparks" }, CustomItems.spawnables.Keys);
        Assert.Equal(new[] { "Thruster Spawner", "Thruster Activator" }, SpawnMenu.items.Select(i => i.title));
        Assert.Same(mod.thrusterObject, SimplePoolManager.pools["Thruster"].prefab);
        var menu = MenuManager.categories.Single(c => c.name == "Thrusters");
        Assert.Equal(new[] { "Thruster Force", "Force Mode", "Delete All Thrusters" }, menu.elements.Keys);
    }

    [Fact]
    public void PreferencesSavedAtQuitAndReadBackAtStart()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Each Run is a separate host process in the same folder. This first run raises the force
        // twice and then quits, which saves the preferences.
        Run(folder, "menu Thruster Force +\nmenu Thruster Force +");
        // The second run starts from the saved value, so one more step reads 300. A third run then
        // attaches a thruster, which takes that force.
        Assert.Contains("Thruster Force 300", Run(folder, "menu Thruster Force +"));
        Assert.Contains("force 300, off", Run(folder, "prop 0 1 3\nspawn Thruster Spawner\npress"));
    }

    static string Run(string folder, string input)
    {
        // This starts the test assembly's own host program under dotnet, with the temporary folder
        // as its working directory, feeding it the input and reading its output.
        var start = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location) { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
        using var host = Process.Start(start);
        host.StandardInput.Write(input);
        host.StandardInput.Close();
        return host.StandardOutput.ReadToEnd();
    }

    [Fact]
    public void AttachJoinsAThrusterWhereTheGunAims()
    {
        Do("prop 0 1 3", "menu Thruster Force +", "spawn Thruster Spawner");
        Near(new Vector3(0, 0.945f, 2.5f), Engine.scene.Single(o => o.name == "GhostThruster(Clone)").transform.position);
        Do("press");
        var thruster = Assert.Single(thrusters);
        Near(new Vector3(0, 0.945f, 2.5f), thruster.transform.position);
        Near(new Vector3(0, 0, 1), thruster.transform.forward);
        Assert.Equal("Prop", thruster.GetComponent<ConfigurableJoint>().connectedBody.name[..4]);
        Assert.Equal(mod.thrusterForce, thruster.force);
        Assert.Equal(new[] { thruster }, mod.activeThrusters);
        Assert.True(Played("GunSFX") && Engine.scene.Any(o => o.name == "Impact_HardSurfaceSparks(Clone)"));
    }

    [Fact]
    public void ModeSwitchStepsFromSpawnerAndWrapsAfterRemover()
    {
        Do("spawn Thruster Spawner");
        var text = Engine.scene.Single(o => o.name == "Text_GunMode").GetComponent<TextMesh>();
        // Starting from Spawner, the modes cycle Selector, Remover, Spawner and back to Selector.
        // The gun's ghost is shown only while the mode is Spawner.
        foreach (var mode in new[] { "Selector", "Remover", "Spawner", "Selector" })
        {
            Do("mode");
            Assert.Equal(mode, text.text);
            Assert.Equal(mode == "Spawner", GunGhost());
        }
    }

    [Fact]
    public void SelectorSelectsAndDeselects()
    {
        var thruster = AttachAndSelect();
        Assert.Equal(new[] { thruster }, mod.selectedThrusters);
        Assert.True(thruster.selected && Shown(thruster, "GhostThruster(Clone)") && Played("selectorAudio"));
        Do("aim 0 1 -3");
        // "aim" turns the gun away, and setting its rotation back to identity points it where it
        // pointed when the thruster was selected. The next press therefore acts on the selected
        // thruster again and deselects it.
        Object.FindObjectsOfType<ThrusterSpawner>().Single().transform.rotation = Quaternion.identity;
        Do("press");
        Assert.Empty(mod.selectedThrusters);
        Assert.False(thruster.selected || Shown(thruster, "GhostThruster(Clone)"));
    }

    [Fact]
    public void RemoverRemovesAndThePoolHandsItOutAgain()
    {
        // This attaches and selects a thruster, then switches to Remover. A press aimed at (0, 1,
        // -3) hits nothing, so the thruster stays until the gun is aimed back at it.
        Do("prop 0 1 3", "spawn Thruster Spawner", "press", "mode", "press", "mode", "aim 0 1 -3", "press");
        var thruster = Assert.Single(thrusters);
        Do("aim 0 1 3", "press");
        Assert.False(thruster.gameObject.activeSelf);
        Assert.Empty(mod.selectedThrusters.Concat(mod.activeThrusters));
        Assert.True(Played("GunSFX"));
        // Back in Spawner mode, the pool's SpawnFromPool hands out the first inactive copy, so the
        // removed thruster returns as the same object.
        Do("mode", "press");
        Assert.Same(thruster, Assert.Single(thrusters));
    }

    [Fact]
    public void GrippingShowsTheGhostsAndLettingGoHidesThem()
    {
        var thruster = AttachAndSelect();
        Do("mode", "mode", "drop");
        Assert.False(GunGhost() || Shown(thruster, "GhostThruster(Clone)"));
        Do("grip Thruster Spawner");
        Assert.True(GunGhost() && Shown(thruster, "GhostThruster(Clone)"));
    }

    [Fact]
    public void ActivatorTogglesTheSelectedOrFiresThemWhileHeld()
    {
        var thruster = AttachAndSelect();
        Do("spawn Thruster Activator", "press");
        Assert.True(thruster.active);
        Do("release", "press");
        Assert.False(thruster.active);
        Object.FindObjectsOfType<ThrusterActivator>().Single().SetNeedsToBeHeld(true);
        Do("press");
        Assert.True(thruster.active);
        Do("release");
        Assert.False(thruster.active);
    }

    [Fact]
    public void ThrusterPushesAlongItsForwardWithFXOnlyWhenOnAndNear()
    {
        var thruster = AttachAndSelect();
        Do("menu Thruster Force +", "spawn Thruster Activator", "press");
        // ForceMode has four values, so at most four steps reach VelocityChange from any starting
        // mode.
        for (var step = 0; step < 4 && mod.thrusterForceMode != ForceMode.VelocityChange; step++)
            Do("menu Force Mode +");
        var velocity = thruster.rb.velocity;
        Do("frames 1");
        // Under VelocityChange, AddForce adds the force without the deltaTime scale. One frame
        // therefore adds exactly forward * force to the velocity.
        Near(velocity + thruster.transform.forward * thruster.force, thruster.rb.velocity);
        Assert.True(Shown(thruster, "FX"));
        // With the head at (0, 1.6, 30), far from the thruster, the FX is hidden even though the
        // thruster is still on. Once the head is back, the press switches the thruster off, so the
        // FX stays hidden.
        Do("head 0 1.6 30");
        Assert.False(Shown(thruster, "FX"));
        Do("head 0 1.6 0", "press");
        Assert.False(Shown(thruster, "FX"));
    }

    [Fact]
    public void MenuSetsForceAndModeAndDeletesAll()
    {
        var thruster = AttachAndSelect();
        var (force, mode) = (mod.thrusterForce, mod.thrusterForceMode);
        Do("menu Thruster Force +", "menu Force Mode +");
        Assert.Equal(force + 100, thruster.force);
        Assert.NotEqual(mode, mod.thrusterForceMode);
        Do("menu Delete All Thrusters");
        Assert.Empty(thrusters);
        Assert.Empty(mod.activeThrusters);
    }

    [Fact]
    public void VolumeIsThreeOverTheCountWithinHalfAndOne()
    {
        Do("prop 0 1 3", "spawn Thruster Spawner", "press");
        Assert.Equal(1f, Assert.Single(thrusters).thrusterSource.volume);
        Do("press", "press", "press");
        Assert.All(thrusters, t => Assert.Equal(0.75f, t.thrusterSource.volume));
        Do("press", "press", "press");
        Assert.All(thrusters, t => Assert.Equal(0.5f, t.thrusterSource.volume));
    }

    [Fact]
    public void SceneUnloadClearsTheSelectionAndDestroyedThrustersLeaveIt()
    {
        // The thruster comes straight from the pool, with no gun involved. The Spawner's "mode"
        // then switches to Selector, so the press selects it.
        CustomItems.SpawnFromPool("Thruster", new Vector3(0, 1, 3), Quaternion.identity);
        Do("spawn Thruster Spawner", "mode", "press");
        // Calling the unload handler directly clears the selection without running the host's
        // scene reload.
        mod.OnSceneWasUnloaded(0, "Scene");
        Assert.Empty(mod.selectedThrusters);
        Do("press");
        Object.Destroy(Assert.Single(mod.selectedThrusters).gameObject);
        // A destroyed thruster compares equal to null, and after one frame it is gone from the
        // selection.
        Do("frames 1");
        Assert.Empty(mod.selectedThrusters);
    }

    [Fact]
    public void TriggerWithNothingToActOnDoesNothing()
    {
        // Aimed at (5, 1, 0), the gun hits nothing, so nothing is attached. Later, in Remover
        // mode, the aim at (0.4, 1, 3) misses the thruster, so it stays.
        Do("prop 0 1 3", "spawn Thruster Spawner", "aim 5 1 0", "press");
        Assert.Empty(thrusters);
        Do("aim 0 1 3", "press", "mode", "mode", "aim 0.4 1 3", "press");
        Assert.Single(thrusters);
    }
}
