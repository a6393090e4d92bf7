using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the condition editor, standing for the condition at ConditionIndex of the chain.
/// </summary>
public class ConditionTemplate : MonoBehaviour
{
    public int ConditionIndex;
    public Button DeleteButton;

    void Start()
    {
        DeleteButton.onClick.AddListener(DeleteCondition);
    }

    public void DeleteCondition()
    {
        AdvancedConditionManager manager = AdvancedConditionManager.Instance;
        manager.Delete(manager.Command.FilteredConditions().ElementAt(ConditionIndex));
    }
}
