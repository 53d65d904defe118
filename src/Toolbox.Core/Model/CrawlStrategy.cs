namespace Toolbox.Core.Model
{
    public enum CrawlStrategy
    {
        // The current diagram's elements and those of its package and sub-packages.
        AllSubSequentDiagramsAndPackageElements
    }
}
