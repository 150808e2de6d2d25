/*
 * Drives one attached thruster: while active, it pushes its own rigidbody along its forward axis
 * every frame, using the force mode chosen in Main. Awake finds its effects, sound and ID children
 * and gives it a selection ghost, which the selector and spawner toggle along with the selected
 * and active flags. Thrusters come from a pool and are removed by deactivation, so OnDisable
 * destroys the attachment joint and takes the thruster out of Main's shared lists.
 */
using System;
using UnityEngine;
using MelonLoader;
using ModThatIsNotMod;
using ModThatIsNotMod.BoneMenu;

namespace QUATATIX.Thrusters
{
    [RegisterTypeInIl2Cpp]
    public class Thruster : MonoBehaviour
    {
        public float force { get; set; } = 250;
        public int activatorID { get; set; } = 1;
        public bool active { get; set; } = false;
        public bool startActive { get; set; } = true;
        public bool selected { get; set; } = false;
        public Thruster(IntPtr ptr) : base(ptr) { }

        #region Variables

        public Rigidbody rb;

        private GameObject _ghostSelection;
        private GameObject _fxGroup;
        private ConfigurableJoint _joint;
        private GameObject _idUI;
        public AudioSource thrusterSource { get; private set; }

        #endregion

        #region Unity Events
        void Awake()
        {
            rb = GetComponent<Rigidbody>();

            // Instantiate names the copy "GhostThruster(Clone)", which is the name the selector
            // and spawner look up.
            _ghostSelection = GameObject.Instantiate(Main.instance.ghostThrusterObject, transform);
            _fxGroup = transform.Find("FX").gameObject;
            _idUI = transform.Find("UI_ID").gameObject;
            _idUI.SetActive(false);

            thrusterSource = _fxGroup.transform.Find("ThrusterSource").GetComponent<AudioSource>();
            thrusterSource.outputAudioMixerGroup = ModThatIsNotMod.Audio.sfxMixer;
        }
        void OnDisable()
        {
            UnityEngine.Object.Destroy(_joint);
            _fxGroup.gameObject.SetActive(false);

            active = false;
            selected = false;

            Main.instance.selectedThrusters.Remove(this);
            Main.instance.activeThrusters.Remove(this);
        }
        void Update()
        {
            // Effects show only within 25 units of the player's head, but thrust is applied at any
            // distance.
            bool playerClose = Vector3.Distance(transform.position, Player.GetPlayerHead().transform.position) <= 25f;
            _fxGroup.SetActive(playerClose && active);
            if (!selected)
                _ghostSelection.SetActive(false);

            if (active)
                rb.AddForce(transform.forward * force, Main.instance.thrusterForceMode);
        }
        #endregion
        public void Activate(bool active)
        {
            this.active = active;
        }
        public void SetAttachmentJoint(ConfigurableJoint joint)
        {
            _joint = joint;
        }
    }
}
