/*
 * Picks thrusters by raycast and keeps Main's shared selection list in step with each thruster's
 * selected flag. The spawner calls CheckThruster to find what the aim ray hits, then
 * SelectThruster, which toggles membership. A new selection raises OnThrusterSelected, whose
 * handler from Start plays a sound and shows the thruster's ghost child.
 */
using ModThatIsNotMod;
using MelonLoader;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace QUATATIX.Thrusters
{
    [RegisterTypeInIl2Cpp]
    public class ThrusterSelector : MonoBehaviour
    {
        public System.Action<Thruster> OnThrusterSelected;

        Transform _raycastStart;
        AudioSource _selectionAudio;

        public ThrusterSelector(IntPtr ptr) : base(ptr) { }

        void Awake()
        {
            _raycastStart = transform.Find("RaycastStart");
            _selectionAudio = transform.Find("selectorAudio").GetComponent<AudioSource>();
        }
        void Start()
        {
            OnThrusterSelected += ThrusterSelectFX;
        }

        void ThrusterSelectFX(Thruster thruster)
        {
            _selectionAudio.Play();
            thruster.transform.Find("GhostThruster(Clone)").gameObject.SetActive(true);
        }

        public Thruster SelectThruster(Thruster thruster)
        {
            // Selecting a thruster that is already selected deselects it; once the flag is false,
            // Thruster.Update hides its ghost.
            if (Main.instance.selectedThrusters.Exists(thrust => thrust == thruster))
            {
                DeselectThruster(thruster);
            }
            else
            {
                thruster.selected = true;
                Main.instance.selectedThrusters?.Add(thruster);
                OnThrusterSelected?.Invoke(thruster);
            }

            return thruster;
        }
        public Thruster DeselectThruster(Thruster thruster)
        {
            thruster.selected = false;
            Main.instance.selectedThrusters?.Remove(thruster);

            return thruster;
        }
        public bool CheckThruster(out Thruster thruster)
        {
            thruster = null;
            var ray = new Ray(_raycastStart.position, _raycastStart.forward);
            if (Physics.Raycast(ray, out var hit))
            {
                // Searching the parents lets a hit on any child collider count as the thruster.
                thruster = hit.collider.GetComponentInParent<Thruster>();

                if (thruster != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

}
