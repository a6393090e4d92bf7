using System;

/// <summary>
/// An error whose message is meant for the user as it is, shown in a dialog rather than as a crash.
/// </summary>
public class SimpleException : Exception
{
    public SimpleException(string message) : base(message)
    {
    }
}
