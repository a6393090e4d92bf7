using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the Unity player's part and no more. It builds what the editor's scene holds,
/// lets it wake, then takes the user's click from the arguments: `&lt;project file&gt; [--debug]`
/// opens that project (with none, the last one) and builds it. It runs frames until no coroutine
/// is left and exits non-zero when the build failed.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Scene.Build();
        string project = args.FirstOrDefault(a => !a.StartsWith("--")) ?? SaveData.ProjectFile;
        bool built = ProjectManager.Open(project) && Manager.Instance.Build(args.Contains("--debug"));
        Scene.RunFrames();
        if (built)
        {
            Console.WriteLine($"Built {SaveData.ProjectFile} into {SaveData.ProjectOutputPath}");
        }
        return built ? 0 : 1;
    }
}

/// <summary>
/// What the editor's scene holds, with the assets Unity would have assigned to it.
/// </summary>
public static class Scene
{
    public static void Build()
    {
        new GameObject("Manager").AddComponent<Manager>();
        LoadAssets(new GameObject("ResourceManager").AddComponent<ResourceManager>());

        var overlay = new GameObject("Overlay");
        ModalWindowManager overlayModal = ModalWindow(overlay);
        GameObject prompt = Child(overlay, "Prompt");
        OverlayManager overlayManager = overlay.AddComponent<OverlayManager>();
        overlayManager.ModalWindowManager = overlayModal;
        overlayManager.PromptGameObject = prompt;
        overlayManager.PromptInput = prompt.AddComponent<TMP_InputField>();
        overlay.SetActive(false);

        var soundTest = new GameObject("SoundTest");
        SoundTestManager soundTestManager = soundTest.AddComponent<SoundTestManager>();
        soundTestManager.Title = Child(soundTest, "Title").AddComponent<TextMeshProUGUI>();
        soundTestManager.AudioSource = soundTest.AddComponent<AudioSource>();
        GameObject keyboard = Child(soundTest, "Keyboard");
        for (int octave = 1; octave <= 2; octave++)
            for (int note = 0; note < 12; note++)
            {
                GameObject key = Child(keyboard, NoteNames[note] + octave);
                key.AddComponent<Button>();
                SoundTrigger trigger = key.AddComponent<SoundTrigger>();
                trigger.NoteName = key.name;
                trigger.Period = OctaveOnePeriods[note] >> (octave - 1);
            }
        soundTest.SetActive(false);

        var conditions = new GameObject("AdvancedConditions");
        conditions.AddComponent<LayoutGroup>();
        conditions.AddComponent<AutofixLayout>();
        AdvancedConditionManager conditionManager = conditions.AddComponent<AdvancedConditionManager>();
        conditionManager.ModalWindowManager = ModalWindow(conditions);
        GameObject list = Child(conditions, "ConditionList");
        list.AddComponent<LayoutGroup>();
        list.AddComponent<AutofixLayout>();
        conditionManager.ConditionListRoot = list.transform;
        GameObject template = Child(conditions, "ConditionTemplate");
        conditionManager.ConditionTemplate = template.AddComponent<ConditionTemplate>();
        conditionManager.ConditionTemplate.DeleteButton = Child(template, "Delete").AddComponent<Button>();
        template.SetActive(false);
    }

    static readonly string[] NoteNames = { "C-", "C#", "D-", "D#", "E-", "F-", "F#", "G-", "G#", "A-", "A#", "B-" };

    /// <summary>The Amiga's note periods of its first octave; each octave above halves them.</summary>
    static readonly int[] OctaveOnePeriods = { 856, 808, 762, 720, 678, 640, 604, 570, 538, 508, 480, 453 };

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    static ModalWindowManager ModalWindow(GameObject parent)
    {
        ModalWindowManager modal = Child(parent, "ModalWindow").AddComponent<ModalWindowManager>();
        modal.confirmButton = Child(modal.gameObject, "Confirm").AddComponent<Button>();
        modal.cancelButton = Child(modal.gameObject, "Cancel").AddComponent<Button>();
        return modal;
    }

    /// <summary>
    /// Each TextAsset field gets the file of its name from Resources; a field with no file is left
    /// as an unassigned asset, holding no text.
    /// </summary>
    static void LoadAssets(ResourceManager resources)
    {
        string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
        foreach (FieldInfo field in typeof(ResourceManager).GetFields().Where(f => f.FieldType == typeof(TextAsset)))
        {
            string file = Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == field.Name);
            field.SetValue(resources, new TextAsset(file == null ? null : File.ReadAllBytes(file)));
        }
    }

    /// <summary>
    /// Runs frames until no coroutine is left.
    /// </summary>
    public static void RunFrames()
    {
        do
        {
            PlayerLoop.RunFrame();
        }
        while (PlayerLoop.HasCoroutines);
    }
}
