using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A key of the sound test keyboard: pressing its button plays the sound at the key's period.
/// </summary>
public class SoundTrigger : MonoBehaviour
{
    public string NoteName;
    public int Period;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(Play);
    }

    public void Play()
    {
        SoundTestManager manager = SoundTestManager.Instance;
        manager.PlaySound(NoteName, manager.LastSound, manager.ViewModel, NoteName);
    }
}
