using UnityEngine;

public class ConditionTemplate : MonoBehaviour
{
    public int ConditionIndex;
}
