// Stand-in for the parts of BONEWORKS (StressLevelZero) that the mod uses: the grip events that the
// player's hand fires, and the spawn category and pool mode of a spawnable.
using UnityEngine;
using UnityEngine.Events;

namespace StressLevelZero.Interaction
{
    public class GripEvents : MonoBehaviour
    {
        public UnityEvent AttachedEvent = new UnityEvent();
        public UnityEvent DetachEvent = new UnityEvent();
        public UnityEvent PrimaryButtonEvent = new UnityEvent();
        public UnityEvent PrimaryButtonEventDown = new UnityEvent();
        public UnityEvent PrimaryButtonEventUp = new UnityEvent();

        internal override Component Clone() => new GripEvents();
    }
}

namespace StressLevelZero.Data
{
    public enum CategoryFilters { GADGETS }
}

namespace StressLevelZero.Pool
{
    public enum PoolMode { Take, Return }
}
