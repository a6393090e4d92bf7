using System.Linq;
using Assets.Scripts.Entities;

/// <summary>
/// The editor's view of one codeblock command: its parameters by binding name and the line of text
/// the codeblock list shows for it.
/// </summary>
public class CodeblockCommandViewModel : IViewModel, IConditionalViewModel
{
    public readonly CodeblockCommand Command;
    public string Text;

    public CodeblockCommandViewModel(CodeblockCommand command)
    {
        Command = command;
        RefreshUI();
    }

    public string GetValue(string binding)
    {
        return Command.GetParameter(binding, null);
    }

    public void SetValue(string binding, string value)
    {
        Command.Parameters[binding] = value;
        OnExternalChange();
    }

    /// <summary>
    /// The command was changed elsewhere: its text is rebuilt and the project saved.
    /// </summary>
    public void OnExternalChange()
    {
        RefreshUI();
        ProjectManager.Save();
    }

    public void RefreshUI()
    {
        string parameters = string.Join(" ", Command.Parameters.Select(p => $"{p.Key}={p.Value}"));
        string conditions = string.Concat(Command.FilteredConditions());
        Text = string.Join(" ", new[] { Command.Type, parameters, conditions.Length > 0 ? "if " + conditions.Trim() : "" }.Where(part => part.Length > 0));
    }
}
