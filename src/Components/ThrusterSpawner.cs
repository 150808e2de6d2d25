/*
 * A handheld gun with three modes that places thrusters on rigidbodies, selects them or removes
 * them. Each frame, Update raycasts from the muzzle point and caches the hit body, point, normal
 * and any thruster under the aim. The primary button then acts on those cached values according to
 * the current mode. Grabbing the mode grip advances the mode, and grabbing the main grip shows the
 * placement ghost and the ghosts of selected thrusters. Static events announce spawns and removals
 * so Main's active list and thruster volumes stay current.
 */
using ModThatIsNotMod;
using MelonLoader;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

namespace QUATATIX.Thrusters
{
    [RegisterTypeInIl2Cpp]
    public class ThrusterSpawner : MonoBehaviour
    {
        int _idx = 0;
        SpawnerMode _mode;

        ThrusterSelector _selector;

        GameObject _ghostThruster;
        Transform _raycastStart;
        Transform _uiGroup;

        StressLevelZero.Interaction.GripEvents _events;
        StressLevelZero.Interaction.GripEvents _modeSelectEvents;

        AudioSource _gunSFX;

        TextMesh _modeTextMesh;

        Rigidbody _lastRigidbody;

        Thruster _lastThruster;

        Vector3 _normal;
        Vector3 _point;

        /// <summary>
        /// These events are static, so every spawner shares their handlers; Main adds one more
        /// spawn handler on each scene load.
        /// </summary>
        public static System.Action<Thruster> OnThrusterSpawned;
        public static System.Action<Thruster> OnThrusterSelected;
        public static System.Action<Thruster> OnThrusterRemoved;

        public ThrusterSpawner(IntPtr ptr) : base(ptr) { }

        void Awake()
        {
            Transform grip = transform.Find("GRIP");
            Transform gripPoint = grip.Find("Eder22_gripPoint");
            _selector = transform.Find("ThrusterSelector").GetComponent<ThrusterSelector>();
            _events = gripPoint.GetComponent<StressLevelZero.Interaction.GripEvents>();
            _raycastStart = transform.Find("RaycastPoint");
            _modeSelectEvents = grip.Find("Selector_OnOff").GetComponent<StressLevelZero.Interaction.GripEvents>();
            _uiGroup = transform.Find("UI");
            _modeTextMesh = _uiGroup.Find("Text_GunMode").GetComponent<TextMesh>();
            _gunSFX = transform.Find("GunSFX").GetComponent<AudioSource>();
            _ghostThruster = GameObject.Instantiate(Main.instance.ghostThrusterObject);
            _ghostThruster.hideFlags = HideFlags.DontUnloadUnusedAsset;
            _ghostThruster.SetActive(false);
            // Starts in Spawner (index 0) and leaves _idx at 1, so the first grab of the mode grip
            // goes to Selector.
            _mode = (SpawnerMode)_idx++;
        }

        void Start()
        {
            _events.AttachedEvent.AddListener((UnityAction)new Action(delegate()
            {
                MainAttachedEvent();
            }));
            _events.DetachEvent.AddListener((UnityAction)new Action(delegate ()
            {
                MainDetachedEvent();
            }));
            _events.PrimaryButtonEvent.AddListener((UnityAction)new Action(delegate ()
            {
                PrimaryButtonDown();
            }));
            _modeSelectEvents.AttachedEvent.AddListener((UnityAction)new Action(delegate ()
            {
                ModeSelectAttached();
            }));
        }

        /// <summary>
        /// Runs once per type, so these handlers are attached once however many spawners exist.
        /// Spawned thrusters join Main's active list, removed ones leave it, and volumes are
        /// recomputed for the new count.
        /// </summary>
        static ThrusterSpawner()
        {
            OnThrusterSpawned += thruster =>
            {
                Main.instance.activeThrusters?.Add(thruster);
                Main.instance.UpdateThrusterVolumes();
            };
            OnThrusterRemoved += thruster =>
            {
                Main.instance.activeThrusters?.Remove(thruster);
                Main.instance.UpdateThrusterVolumes();
            };
        }
        void Update()
        {
            CheckSurface();

            if (_mode == SpawnerMode.Spawner)
            {
                // The ghost follows the last valid hit; after a miss, CheckSurface keeps the old
                // point and normal, so the ghost stays where it was.
                if (_lastRigidbody != null)
                {
                    // Uses the same offset and rotation as AttachThruster, so the ghost previews
                    // the exact placement: 0.055 units down in world space, facing into the
                    // surface.
                    _ghostThruster.transform.position = _point + (Vector3.up * -0.055f);
                    _ghostThruster.transform.rotation = Quaternion.LookRotation(-_normal);
                }
            }
            else
            {
                // Hidden every frame outside Spawner mode, which overrides the SetActive(true) in
                // MainAttachedEvent.
                _ghostThruster.SetActive(false);
            }
        }

        #region Events

        void MainAttachedEvent()
        {
            _ghostThruster.SetActive(true);

            foreach (var thruster in Main.instance.selectedThrusters)
            {
                var ghostSelect = thruster.transform.Find("GhostThruster(Clone)").gameObject;

                if (ghostSelect != null)
                {
                    ghostSelect.SetActive(true);
                }
            }
        }
        void MainDetachedEvent()
        {
            _ghostThruster.SetActive(false);

            foreach (var thruster in Main.instance.selectedThrusters)
            {
                var ghostSelect = thruster.transform.Find("GhostThruster(Clone)").gameObject;

                if (ghostSelect != null)
                {
                    ghostSelect.SetActive(false);
                }
            }
        }
        void PrimaryButtonDown()
        {
            switch (_mode)
            {
                case SpawnerMode.Spawner:
                    AttachThruster();
                    break;
                case SpawnerMode.Selector:
                    if (_selector.CheckThruster(out var thruster))
                    {
                        _selector.SelectThruster(thruster);
                    }
                    break;
                case SpawnerMode.Remover:
                    // _lastThruster comes from this frame's CheckSurface in Update; it is null
                    // when the ray misses or hits no rigidbody, and RemoveThruster then does
                    // nothing.
                    RemoveThruster(_lastThruster);
                    break;
            }
        }
        void ModeSelectAttached()
        {
            // Trace with three modes: _idx 1 gives Selector and becomes 2; 2 gives Remover and
            // becomes 3, which is above 2, so it resets to 0; 0 gives Spawner and becomes 1.
            _mode = (SpawnerMode)_idx++;

            switch (_mode)
            {
                case SpawnerMode.Spawner:
                    _modeTextMesh.text = "Spawner";
                    _ghostThruster.SetActive(true);
                    break;
                case SpawnerMode.Selector:
                    _modeTextMesh.text = "Selector";
                    break;
                case SpawnerMode.Remover:
                    _modeTextMesh.text = "Remover";
                    break;
            }
            if (_idx > Enum.GetNames(typeof(SpawnerMode)).Length - 1)
            {
                _idx = 0;
            }
        }
        #endregion

        void AttachThruster()
        {
            // Checks the aim again so placement uses a fresh hit; with no valid rigidbody hit,
            // nothing spawns.
            if (!CheckSurface()) return;

            var thruster = CustomItems.SpawnFromPool("Thruster", Vector3.zero, Quaternion.identity);
            thruster.transform.position = _point + (Vector3.up * -0.055f);
            // Forward points into the surface, and Thruster pushes along forward, so thrust drives
            // toward the body it is attached to.
            thruster.transform.rotation = Quaternion.LookRotation(-_normal);

            _gunSFX.Play();
            CustomItems.SpawnFromPool("Spawn Sparks", thruster.transform.position, thruster.transform.rotation);

            // The joint sits on the thruster and connects to the hit body; handing it to the
            // thruster lets Thruster.OnDisable destroy it when the thruster goes back to the pool.
            var joint = thruster.AddComponent<ConfigurableJoint>();
            SetupJoint(_lastRigidbody, joint);

            var thrusterComp = thruster.GetComponent<Thruster>();
            thrusterComp.SetAttachmentJoint(joint);

            // Adds the thruster to Main's active list and recomputes volumes; Main's scene-load
            // handlers set its force.
            OnThrusterSpawned?.Invoke(thrusterComp);
        }

        void RemoveThruster(Thruster thruster)
        {
            if (thruster == null) return;
            if (_mode != SpawnerMode.Remover) return;

            CustomItems.SpawnFromPool("Spawn Sparks", thruster.transform.position, thruster.transform.rotation);
            _gunSFX.Play();
            // Deactivating instead of destroying returns it to the pool; Thruster.OnDisable drops
            // the joint and list entries before the event below fires.
            thruster.gameObject.SetActive(false);

            OnThrusterRemoved?.Invoke(thruster);
        }

        void SetupJoint(Rigidbody connectedBody, ConfigurableJoint joint)
        {
            // All six axes are Limited, but no limit values are set here, so the joint's default
            // limits decide how far the thruster can move.
            joint.connectedBody = connectedBody;
            joint.xMotion = ConfigurableJointMotion.Limited;
            joint.yMotion = ConfigurableJointMotion.Limited;
            joint.zMotion = ConfigurableJointMotion.Limited;
            joint.angularXMotion = ConfigurableJointMotion.Limited;
            joint.angularYMotion = ConfigurableJointMotion.Limited;
            joint.angularZMotion = ConfigurableJointMotion.Limited;
        }
        bool CheckSurface()
        {
            var ray = new Ray(_raycastStart.position, _raycastStart.forward);
            if (Physics.Raycast(ray, out var hit))
            {
                // Skips hits without a rigidbody and hits on the gun itself, so a thruster is only
                // placed on another physics body.
                if (hit.rigidbody != null && hit.rigidbody != GetComponent<Rigidbody>())
                {
                    _lastRigidbody = hit.rigidbody;
                    _lastThruster = hit.rigidbody.GetComponentInParent<Thruster>();
                    _normal = hit.normal;
                    _point = hit.point;
                    return true;
                }
            }
            // Only the thruster is cleared on a miss; the body, point and normal keep their last
            // values.
            _lastThruster = null;
            return false;
        }
    }

}
