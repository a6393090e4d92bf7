/*
 * Plays project sounds for preview and, on the amiga compiler, opens a note keyboard that can
 * write the chosen note back into a view model. Open looks up the sound, then either plays it
 * right away or stores the view model and binding and shows the keyboard. Later PlaySound calls
 * turn a note name or number into a period through the child SoundTrigger components and play the
 * sound's clip at that period. The view-model write uses the Binding stored by the last Open.
 */
using Assets.Scripts.Containers.ContainerInterfaces;
using TMPro;
using UnityEngine;

public class SoundTestManager : Singleton<SoundTestManager>
{
    public TextMeshProUGUI Title;
    public AudioSource AudioSource;

    internal ISoundContainer LastSound;
    internal IViewModel ViewModel;
    string Binding;

    public void Open(string id, IViewModel vm, string binding)
    {
        // Cleared first so a failed lookup or a non-amiga preview keeps no view model from an
        // earlier Open.
        ViewModel = null;
        LastSound = GetSound(id);
        if (LastSound == null)
        {
            return;
        }
        // Non-amiga compilers play the sound once without a note, and the keyboard is not shown.
        if (Manager.Compiler != Assets.Scripts.Compiler.Compilers.amiga)
        {
            PlaySound(null, LastSound);
            return;
        }
        ViewModel = vm;
        Binding = binding;
        Title.text = "Sound Test Keyboard - " + id;
        // Activation comes before the first PlaySound because GetComponentsInChildren, used by
        // GetPeriod, skips inactive objects by default.
        gameObject.SetActive(true);
        if (vm != null)
        {
            // With a view model, the first play uses the note currently bound to the binding and
            // writes the same note back.
            PlaySound(vm.GetValue(binding), LastSound, vm, vm.GetValue(binding));
        }
        else
        {
            PlaySound(null, LastSound);
        }
    }

    ISoundContainer GetSound(string id)
    {
        if (Functions.IsNoneOrEmpty(id))
        {
            return null;
        }
        // The id is normalized before lookup, so only entries stored under the normalized form are
        // found.
        id = Functions.TrimToLowerInvariant(id);
        if (!Manager.Instance.SoundDictionary.TryGetValue(id, out var sound))
        {
            return null;
        }
        return sound;
    }

    int GetPeriod(string note)
    {
        // A null or empty note gives period 0, the value played when no note is chosen.
        if (string.IsNullOrEmpty(note))
        {
            return 0;
        }

        // A numeric note is taken directly as the period, so "428" gives 428.
        if (int.TryParse(note, out var result))
        {
            return result;
        }

        foreach (SoundTrigger st in transform.GetComponentsInChildren<SoundTrigger>())
        {
            // Both names go through Functions.TrimToLowerInvariant before comparing; the first
            // matching trigger wins and an unknown name gives 0.
            if (Functions.TrimToLowerInvariant(st.NoteName) == Functions.TrimToLowerInvariant(note))
            {
                return st.Period;
            }
        }

        return 0;
    }

    internal void PlaySound(string name, string sound, IViewModel viewModel = null, string note = null)
    {
        PlaySound(name, GetSound(sound), viewModel, note);
    }

    internal void PlaySound(string name, ISoundContainer sound, IViewModel viewModel = null, string note = null)
    {
        if (sound == null)
        {
            return;
        }
        int period = GetPeriod(note);
        if (viewModel != null)
        {
            // Writes name to the Binding stored by Open, not to a parameter, so this relies on an
            // earlier Open having set it.
            viewModel.SetValue(Binding, name);
        }
        AudioSource.PlayOneShot(sound.ToClip(period));
    }
}
