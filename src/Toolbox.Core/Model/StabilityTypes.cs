namespace Toolbox.Core.Model
{
    // Ordered: a command shows when its minimum is at or above the toolbox's stability.
    public enum StabilityTypes
    {
        Alpha,
        Beta,
        Release
    }
}
