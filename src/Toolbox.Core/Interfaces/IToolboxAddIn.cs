using System;

namespace Toolbox.Core.Interfaces
{
    /// <summary>
    /// The add-in EA talks to: its core, EA's App, and its own settings.
    /// </summary>
    public interface IToolboxAddIn
    {
        IToolboxCore Core { get; }
        EA.App App { get; }
        event EventHandler ActiveRepositoryChanged;
        string GetAddInSetting(string name, string defaultValue);
    }
}
