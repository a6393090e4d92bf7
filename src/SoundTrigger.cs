using UnityEngine;

public class SoundTrigger : MonoBehaviour
{
    public string NoteName;
    public int Period;
}
