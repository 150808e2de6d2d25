/*
 * A handheld trigger that switches the thrusters in Main's shared selection list on and off. The
 * grip's primary-button down and up events are wired in Start. Each press either toggles every
 * selected thruster once or, when needsToBeHeld is set, only records that the button is down. In
 * hold mode, Update writes that held state to each selected thruster every frame, so they fire
 * only while the trigger is kept pressed.
 */
using MelonLoader;
using UnityEngine;
using UnityEngine.Events;
using System;
using StressLevelZero.Interaction;
using System.Collections.Generic;

namespace QUATATIX.Thrusters
{
    [RegisterTypeInIl2Cpp]
    public class ThrusterActivator : MonoBehaviour
    {
        public List<Thruster> selectedThrusters { get; private set; }

        public bool needsToBeHeld { get; set; } = false;

        bool _isHeld = false;

        GameObject _idUI;
        GripEvents _events;


        public ThrusterActivator(IntPtr ptr) : base(ptr) { }

        void Awake()
        {
            _events = transform.Find("Grip").GetComponent<GripEvents>();
            _idUI = transform.Find("UI").gameObject;
            _idUI.SetActive(false);
        }

        void Start()
        {
            _events.PrimaryButtonEventDown.AddListener((UnityAction)new Action(delegate ()
            {
                OnTriggerPressedEvent();
            }));
            _events.PrimaryButtonEventUp.AddListener((UnityAction)new Action(delegate ()
            {
                OnTriggerReleaseEvent();
            }));
        }

        void Update()
        {
            if (needsToBeHeld)
            {
                ActivateSelected(_isHeld);
            }
        }

        void OnTriggerPressedEvent()
        {
            if (!needsToBeHeld)
            {
                //If this is a pressable button, then it will toggle the Thrusters
                ActivateSelected();
            }
            else
            {
                _isHeld = true;
            }
        }

        void OnTriggerReleaseEvent()
        {
            _isHeld = false;
        }

        public void SetNeedsToBeHeld(bool value)
        {
            needsToBeHeld = value;
        }

        /// <summary>
        /// In hold mode this runs every frame, so any other change to these thrusters' active flag
        /// is overwritten on the next frame.
        /// </summary>
        void ActivateSelected(bool value)
        {
            foreach (var thruster in Main.instance.selectedThrusters)
            {
                thruster.active = value;
            }
        }

        /// <summary>
        /// Each thruster is flipped on its own, so a mixed selection stays mixed: one on and one
        /// off become off and on.
        /// </summary>
        void ActivateSelected()
        {
            foreach (var thruster in Main.instance.selectedThrusters)
            {
                thruster.active = !thruster.active;
            }
        }
    }
}
