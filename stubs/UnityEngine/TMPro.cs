// Stand-in for TextMesh Pro of the Unity host, which can't be had here: text fields that hold
// their text and draw nothing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text;

        /// <summary>Stand-in only: set once the field has been given the focus.</summary>
        public bool isFocused;

        public void Select() => isFocused = true;
    }
}
