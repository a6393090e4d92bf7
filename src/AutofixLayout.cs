using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps its own LayoutGroup rebuilt whenever a direct child changes active state, then passes the
/// rebuild up to the nearest ancestor that has this component.
/// </summary>
[DisallowMultipleComponent]
public class AutofixLayout : MonoBehaviour
{
    public HashSet<int> enabledChildren = new HashSet<int>();
    public HashSet<int> disabledChildren = new HashSet<int>();
    bool isDirty = false;

    void Update()
    {
        // A change found in one frame is applied at the start of the next frame, after the scan
        // below has run.
        if (isDirty)
        {
            RefreshUI();
            isDirty = false;
        }

        // Each child marks the layout dirty once per state change. The ids of destroyed children
        // stay in the sets.
        foreach (Transform child in transform)
        {
            int id = child.gameObject.GetInstanceID();

            if (child.gameObject.activeInHierarchy)
            {
                if (!enabledChildren.Contains(id))
                {
                    enabledChildren.Add(id);
                    disabledChildren.Remove(id);
                    isDirty = true;
                }
            }
            else
            {
                if (!disabledChildren.Contains(id))
                {
                    disabledChildren.Add(id);
                    enabledChildren.Remove(id);
                    isDirty = true;
                }
            }
        }
    }

    public void RefreshUI()
    {
        // Requires a LayoutGroup on the same object. Turning it off and on forces the group to
        // rebuild.
        LayoutGroup layoutGroup = GetComponent<LayoutGroup>();

        layoutGroup.enabled = false;
        layoutGroup.enabled = true;

        Transform parent = transform.parent;
        while (parent)
        {
            AutofixLayout parentAutofix = parent.GetComponent<AutofixLayout>();
            if (parentAutofix)
            {
                // Only the nearest ancestor is called, because its own RefreshUI continues the
                // walk upward.
                parentAutofix.RefreshUI();
                return;
            }
            parent = parent.parent;
        }
    }

    public void OnEnable() {
        // This first line is, in principle, not necessary. Its purpose is to
        // override the layout updates that happen at a higher loop depth that
        // May have prematurely refreshed the UI.
        Canvas.ForceUpdateCanvases();

        // This second line, meanwhile, instructs all parents of this layout,
        // including those with a loop depth greater than that of this layout. The
        // reason for having two in the first place is because Unity can
        // prematurely calculate the dimensions for certain objects, if they have
        // not been enabled prior to the last UI refresh. This line ensures this
        // refresh directive is also given to these objects. Without these lines,
        // certain objects on the action bar might be the wrong sizes on load.
        RefreshUI();
    }
}
