using System.Collections.Generic;
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities.Project;
using Assets.Scripts.Export;

/// <summary>
/// Holds the open project and what was loaded from it, and builds it.
/// </summary>
public class Manager : Singleton<Manager>
{
    /// <summary>The compiler family of the open project's platform.</summary>
    public static Compilers Compiler;

    public ProjectBase ProjectBase;
    public Dictionary<string, ProjectAsset> FontDictionary = new Dictionary<string, ProjectAsset>();
    public Dictionary<string, ProjectAsset> NumberFontDictionary = new Dictionary<string, ProjectAsset>();
    public Dictionary<string, GameSound> SoundDictionary = new Dictionary<string, GameSound>();
    /// <summary>The editor's view of each codeblock command, in the codeblocks' order.</summary>
    public List<CodeblockCommandViewModel> CommandViewModels = new List<CodeblockCommandViewModel>();

    /// <summary>
    /// Builds the open project for its target platform; a failure is shown to the user.
    /// </summary>
    public bool Build(bool debug)
    {
        try
        {
            switch (ProjectBase.Data.TargetPlatform)
            {
                case "neogeo":
                    new Compiler_NeoGeo(debug, false);
                    break;
                case "neogeocd":
                    new Compiler_NeoGeo(debug, true);
                    break;
                default:
                    throw new SimpleException($"There is no compiler for the platform '{ProjectBase.Data.TargetPlatform}'");
            }
            return true;
        }
        catch (SimpleException e)
        {
            ShowError("Build failed", e);
            return false;
        }
    }

    internal static void ShowError(string title, SimpleException e)
    {
        OverlayManager.Instance.Confirm(title, e.Message, null, true, false);
    }
}
