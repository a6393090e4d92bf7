// Stand-in for UnityEngine.UI of the Unity host, which can't be had here. Nothing is laid out or
// drawn: a LayoutGroup counts the rebuilds that turning it on asks for, a Button is pressed by
// invoking its onClick.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class LayoutGroup : MonoBehaviour
    {
        /// <summary>Stand-in only: how many times the group was asked to rebuild.</summary>
        public int rebuildCount;

        void OnEnable() => rebuildCount++;
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
