// Stand-in for the Unity engine (not the engine's code): UI buttons and their click events, and the
// TextMeshPro texts. A listener set in the scene follows its object into an instantiated copy; one
// added while the game runs does not.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> persistent = new List<UnityAction>();
        readonly List<UnityAction> runtime = new List<UnityAction>();

        public void AddListener(UnityAction call) => runtime.Add(call);

        /// <summary>A listener as the scene sets it.</summary>
        public void AddPersistentListener(UnityAction call) => persistent.Add(call);

        public void Invoke()
        {
            foreach (var call in persistent.Concat(runtime).ToList()) call();
        }

        internal UnityEvent Copy(Dictionary<object, object> map)
        {
            var copy = new UnityEvent();
            foreach (var call in persistent)
            {
                copy.persistent.Add(call.Target != null && map.TryGetValue(call.Target, out var target)
                    ? (UnityAction)System.Delegate.CreateDelegate(typeof(UnityAction), target, call.Method)
                    : call);
            }
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace TMPro
{
    public class TMP_Text : Component
    {
        public string text = "";
        public Color color = new Color(1, 1, 1);
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
