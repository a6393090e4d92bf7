/*
 * Drives the editor UI in the test scene through several screens: the advanced condition editor on
 * an if command's chained conditions, the overlay's prompt and confirm windows with their
 * callbacks and Escape handling, per-frame layout rebuilds, and the sound test window. Each test
 * sets up its project or scene through the TestScene helpers. It then advances frames with
 * PlayerLoop.RunFrame or RunFrames before checking state, because some UI changes only appear
 * after a frame has run.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;

public class DialogTests
{
    [Fact]
    public void ConditionRowsFollowTheChainAndDeleteTheirOwnCondition()
    {
        // Five conditions are chained with Or, And, Or and a plain separator; the editor shows
        // four rows, and the fifth stays hidden until a row is removed.
        string file = Project(Code("#main", "if|?a == 1 Or|?b == 2 And|?c == 3 Or|?d == 4|?e == 5"));
        CodeblockCommandViewModel vm = Manager.Instance.CommandViewModels[0];
        AdvancedConditionManager manager = AdvancedConditionManager.Instance;
        manager.Open(vm, vm.Command);
        ConditionTemplate[] Rows() => manager.ConditionListRoot.GetComponentsInChildren<ConditionTemplate>();
        Assert.Equal(4, Rows().Length);
        PlayerLoop.RunFrame();

        // Deleting the fourth row's condition shows the hidden fifth one.
        Rows()[3].DeleteButton.onClick.Invoke();
        // Each row reaches its condition through ConditionIndex into the filtered conditions, so
        // the left sides name the conditions the rows now show.
        Assert.Equal(new[] { "a", "b", "c", "e" }, Rows().Select(r => vm.Command.FilteredConditions().ElementAt(r.ConditionIndex).LeftSide));

        // Deleting the last one ends the chain at the one before; deleting a middle one keeps the rest.
        Rows()[3].DeleteButton.onClick.Invoke();
        Rows()[1].DeleteButton.onClick.Invoke();
        Assert.Equal(2, Rows().Length);
        // The list root keeps four children, but only two of them are condition rows.
        Assert.Equal(4, manager.ConditionListRoot.childCount);
        // The rows were a, b, c, e; removing e and then b leaves a Or c, and the command's text
        // shows exactly that.
        Assert.Equal("if if a == 1 or c == 3", vm.Text);
        // The saved project file no longer holds b as a quoted string.
        Assert.DoesNotContain("\"b\"", File.ReadAllText(file));
    }

    [Fact]
    public void PromptsAndConfirmsRunTheirActions()
    {
        Ensure();
        OverlayManager overlay = OverlayManager.Instance;
        string typed = null;
        int finals = 0, cancels = 0;
        // The arguments are title, description and initial text, then a callback for the typed
        // text, one for cancel, and one that runs after either choice.
        overlay.Prompt("Name", "Type a name", "hero", text => typed = text, () => cancels++, () => finals++);
        Assert.Equal("hero", overlay.PromptInput.text);
        RunFrames();
        overlay.PromptInput.text = "villain";
        overlay.ModalWindowManager.onConfirm.Invoke();
        Assert.Equal(("villain", 1, 0), (typed, finals, cancels));

        overlay.Prompt("Name", "Type a name", "x", text => typed = text, () => cancels++, () => finals++);
        RunFrames();
        overlay.ModalWindowManager.onCancel.Invoke();
        // Cancel leaves typed unchanged and counts one cancel, yet the final callback still runs,
        // so finals reaches 2.
        Assert.Equal(("villain", 2, 1), (typed, finals, cancels));
        Assert.False(overlay.ModalWindowManager.isOn);

        // Escape closes the overlay only when a button is shown.
        overlay.Confirm("Wait", "Working", null, false, false);
        RunFrames();
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.True(overlay.gameObject.activeSelf);
        LayoutGroup layout = AdvancedConditionManager.Instance.ConditionListRoot.GetComponent<LayoutGroup>();
        // Takes the count before the confirm window opens, so only that window's layout passes are
        // counted.
        int rebuilds = layout.rebuildCount;
        overlay.Confirm("Done", "Finished", null, true, false);
        RunFrames();
        // The window's layout pass refreshes every layout once a frame for five frames.
        Assert.Equal(rebuilds + 5, layout.rebuildCount);
        Assert.Equal((true, false), (overlay.ModalWindowManager.confirmButton.gameObject.activeSelf, overlay.ModalWindowManager.cancelButton.gameObject.activeSelf));
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.False(overlay.gameObject.activeSelf);
    }

    [Fact]
    public void AChildTurningOffRebuildsItsLayoutAndTheParents()
    {
        Ensure();
        RunFrames();
        Transform list = AdvancedConditionManager.Instance.ConditionListRoot;
        // Adds a row under the condition list; the two frames let layouts settle before the counts
        // are taken.
        GameObject child = Scene.Child(list.gameObject, "row");
        PlayerLoop.RunFrame();
        PlayerLoop.RunFrame();
        int ListRebuilds() => list.GetComponent<LayoutGroup>().rebuildCount;
        int ParentRebuilds() => list.parent.GetComponent<LayoutGroup>().rebuildCount;
        var before = (ListRebuilds(), ParentRebuilds());

        child.SetActive(false);
        PlayerLoop.RunFrame();
        // Turning the child off rebuilds nothing in the same frame; on the next frame the list and
        // its parent each rebuild once.
        Assert.Equal(before, (ListRebuilds(), ParentRebuilds()));
        PlayerLoop.RunFrame();
        Assert.Equal((before.Item1 + 1, before.Item2 + 1), (ListRebuilds(), ParentRebuilds()));
        Object.Destroy(child);
    }

    /// <summary>
    /// Ends with a comma and space so it can prefix more project content; the first sound test
    /// trims them when it stands alone.
    /// </summary>
    const string Sounds = "\"Sounds\": [ { \"ID\": \"jump\", \"File\": \"assets/jump.wav\" } ], ";

    [Fact]
    public void TheSoundTestPlaysOnceOrShowsTheAmigaKeyboard()
    {
        SoundTestManager soundTest = SoundTestManager.Instance;
        Project(Sounds.TrimEnd(',', ' '));
        // With no view model, Open plays the sound once and the window stays closed, even though
        // the ID is passed as Jump while the project defines jump.
        soundTest.Open("Jump", null, null);
        Assert.Equal(22050, soundTest.AudioSource.lastPlayedClip.frequency);
        Assert.False(soundTest.gameObject.activeSelf);

        // On the amiga target, opening with a view model and a property name shows the keyboard,
        // plays the command's current note and keeps it as that property's value.
        Project(Sounds + Code("#main", "playsound|sound=jump|note=C-2"), "amiga");
        CodeblockCommandViewModel vm = Manager.Instance.CommandViewModels[0];
        soundTest.Open("jump", vm, "note");
        Assert.Equal("Sound Test Keyboard - jump", soundTest.Title.text);
        Assert.Equal(3546895 / 428, soundTest.AudioSource.lastPlayedClip.frequency);
        Assert.Equal("C-2", vm.GetValue("note"));

        PlayerLoop.RunFrame();
        // Each key divides the same constant by its own divisor; pressing A-1 plays at the lower
        // rate and rewrites note in the command text.
        soundTest.GetComponentsInChildren<SoundTrigger>().First(t => t.NoteName == "A-1").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(3546895 / 508, soundTest.AudioSource.lastPlayedClip.frequency);
        Assert.Equal("playsound sound=jump note=A-1", vm.Text);
        soundTest.gameObject.SetActive(false);
    }
}
