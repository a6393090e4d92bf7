/// <summary>
/// An editor view over an entity, read and written by binding name.
/// </summary>
public interface IViewModel
{
    string GetValue(string binding);
    void SetValue(string binding, string value);
}

/// <summary>
/// A view over a command with conditions, told when the condition editor changed them.
/// </summary>
public interface IConditionalViewModel
{
    void OnExternalChange();
    void RefreshUI();
}
