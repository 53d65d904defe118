using Toolbox.Core.Helpers;
using Toolbox.Core.Model;

namespace Toolbox.Core.Interfaces
{
    /// <summary>
    /// What a toolbox hands its logic: the add-in, its assembly, its log and its stability.
    /// </summary>
    public interface IToolboxInfo
    {
        IToolboxAddIn AddIn { get; }
        AssemblyInfo Info { get; }
        Logger Logger { get; }
        StabilityTypes Stability { get; }
    }
}
