/*
 * The MelonLoader entry point and the shared state for the thruster components. On start it reads
 * the saved force, creates the selection and active lists, loads the embedded asset bundle, puts
 * components on the prefabs, registers pools and spawn-menu items, and builds the menu. Components
 * reach the lists, prefabs, force and force mode through the static instance, so
 * OnApplicationStart must run before any of them wakes. On quit, the force is written back to
 * preferences.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using ModThatIsNotMod;
using ModThatIsNotMod.BoneMenu;
using ModThatIsNotMod.Pooling;
using StressLevelZero.Data;

namespace QUATATIX.Thrusters
{
    public class Main : MelonMod
    {
        #region Variables

        public static Main instance { get; private set; }

        public AssetBundle resources { get; private set; }

        public GameObject thrusterObject { get; private set; }
        public GameObject thrusterSpawnerObject { get; private set; }
        public GameObject thrusterActivatorObject { get; private set; }
        public GameObject thrusterSelectorObject { get; private set; }
        public GameObject thrusterSelectionUI { get; private set; }
        public GameObject ghostThrusterObject { get; private set; }
        public GameObject impactMetalObject { get; private set; }

        public List<Thruster> selectedThrusters { get; private set; }
        public List<Thruster> activeThrusters { get; private set; }

        public float thrusterForce { get; private set; } = 0f;
        private float minThrusterVolume = 0.5f;
        private float maxThrusterVolume = 1f;
        public ForceMode thrusterForceMode { get; private set; } = ForceMode.Acceleration;

        #endregion

        #region Melon Events

        public override void OnApplicationStart()
        {
            if (instance == null) instance = this;

            MelonPreferences_Category category = MelonPreferences.GetCategory("Thrusters");

            // Without a saved category, the force stays at 0 until it is changed from the menu.
            if (category != null)
                thrusterForce = (float)MelonPreferences.GetEntry("Thrusters", "Thruster Force").BoxedValue;
            
            selectedThrusters = new List<Thruster>();
            activeThrusters = new List<Thruster>();

            InitializeAssets();
            InitializeSpawnables();
            SetupMenu();
        }
        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            // Each scene load adds one more spawn handler, and each sets a new thruster's force to
            // the current menu value.
            ThrusterSpawner.OnThrusterSpawned += (thruster) => thruster.force = thrusterForce;
        }
        public override void OnSceneWasUnloaded(int buildIndex, string sceneName)
        {
            // Only the selection is cleared; active thrusters leave their list through
            // Thruster.OnDisable.
            selectedThrusters.Clear();
        }
        public override void OnUpdate()
        {
            for (var i = 0; i < selectedThrusters.Count; i++)
            {
                // Unity's == treats destroyed objects as null. After RemoveAt, the next entry
                // slides into index i and is not checked until a later frame.
                if (selectedThrusters[i] == null)
                    selectedThrusters.RemoveAt(i);
            }
        }
        public override void OnApplicationQuit()
        {
            MelonPreferences_Category category = null;

            // The first quit creates the category and entry, so the next start finds and loads
            // them.
            if (MelonPreferences.GetCategory("Thrusters") == null)
            {
                category = MelonPreferences.CreateCategory("Thrusters");
                category.CreateEntry("Thruster Force", thrusterForce);
            }
            MelonPreferences.GetEntry("Thrusters", "Thruster Force").BoxedValue = thrusterForce;
        }
        #endregion

        #region Methods

        public void UpdateThrusterVolumes()
        {
            // Any exception stops the loop and is swallowed, leaving the remaining thrusters at
            // their old volume.
            try
            {
                // Volume is 3 divided by the count, clamped to 0.5..1: 2 thrusters give 1.5, so 1;
                // 4 give 0.75; 10 give 0.3, so 0.5. With none, the float division gives infinity,
                // clamped to 1.
                float thrusterVolume = 1f / activeThrusters.Count * 3f;
                float volume = Mathf.Min(Mathf.Max(thrusterVolume, minThrusterVolume), maxThrusterVolume);

                for (var i = 0; i < activeThrusters.Count; i++)
                {
                    activeThrusters[i].thrusterSource.volume = volume;
                }
            }
            catch { }
        }

        void InitializeAssets()
        {
            // The callback runs before UseEmbeddedResource returns, so resources is set before the
            // LoadAsset calls below.
            Assembly.UseEmbeddedResource("QUATATIX.Thrusters.Resources.thruster.pak",
            (bytes) => resources = AssetBundle.LoadFromMemory(bytes));

            thrusterObject = resources.LoadAsset("Thruster").Cast<GameObject>();
            ghostThrusterObject = resources.LoadAsset("GhostThruster").Cast<GameObject>();
            ghostThrusterObject.hideFlags = HideFlags.DontUnloadUnusedAsset;

            thrusterSpawnerObject = resources.LoadAsset("ThrusterSpawner").Cast<GameObject>();
            thrusterActivatorObject = resources.LoadAsset("ThrusterActivator").Cast<GameObject>();
            // The selector is a child of the spawner prefab, so each spawner carries its own.
            thrusterSelectorObject = thrusterSpawnerObject.transform.Find("ThrusterSelector").gameObject;
            impactMetalObject = resources.LoadAsset("Impact_HardSurfaceSparks").Cast<GameObject>();

            thrusterObject.AddComponent<Thruster>();
            thrusterSpawnerObject.AddComponent<ThrusterSpawner>();
            thrusterActivatorObject.AddComponent<ThrusterActivator>();
            thrusterSelectorObject.AddComponent<ThrusterSelector>();
        }
        void InitializeSpawnables()
        {
            // The names "Thruster" and "Spawn Sparks" are the ones ThrusterSpawner passes to
            // SpawnFromPool.
            var thrusterSpawnable = CustomItems.CreateSpawnableObject(thrusterObject, "Thruster", 
                CategoryFilters.GADGETS, StressLevelZero.Pool.PoolMode.Take, 10, true, true);

            var thrusterSpawnerSpawnable = CustomItems.CreateSpawnableObject(thrusterSpawnerObject, "Thruster Spawner", 
                CategoryFilters.GADGETS, StressLevelZero.Pool.PoolMode.Return, 2, false, true);
            
            var thrusterActivatorSpawnable = CustomItems.CreateSpawnableObject(thrusterActivatorObject, "Thruster Activator", 
                CategoryFilters.GADGETS, StressLevelZero.Pool.PoolMode.Take, 2, false, true);
            
            var thrusterSelectorSpawnable = CustomItems.CreateSpawnableObject(thrusterSelectorObject, "Thruster Selector", 
                CategoryFilters.GADGETS, StressLevelZero.Pool.PoolMode.Return, 2, false, true);

            var impactMetalSpawnable = CustomItems.CreateSpawnableObject(impactMetalObject, "Spawn Sparks",
                CategoryFilters.GADGETS, StressLevelZero.Pool.PoolMode.Return, 2, false, true);

            SpawnMenu.AddItem(thrusterSpawnerSpawnable);
            SpawnMenu.AddItem(thrusterActivatorSpawnable);

            SimplePoolManager.CreatePool(thrusterObject, "Thruster", 10, SimplePool.PoolMode.Return);
        }
        void SetupMenu()
        {
            MenuCategory category = MenuManager.CreateCategory("Thrusters", Color.yellow);

            category.CreateFloatElement("Thruster Force", Color.white, thrusterForce, value =>
            {
                thrusterForce = value;
                // Applies only to selected thrusters; new thrusters get the value through the
                // spawn handlers.
                foreach (var thruster in selectedThrusters)
                {
                    thruster.force = value;
                }
            }, 100f, float.NegativeInfinity, float.PositiveInfinity, true);

            // Thruster.Update reads this each frame, so a change takes effect at once.
            category.CreateEnumElement("Force Mode", Color.white, thrusterForceMode, 
                value => thrusterForceMode = (ForceMode)value);

            category.CreateFunctionElement("Delete All Thrusters", Color.red, () =>
            {
                foreach (var thruster in UnityEngine.Object.FindObjectsOfType<Thruster>())
                {
                    // Deactivating runs Thruster.OnDisable, which detaches each thruster and
                    // removes it from the shared lists.
                    thruster.gameObject.SetActive(false);
                }
            });
        }

        #endregion
    }
}
