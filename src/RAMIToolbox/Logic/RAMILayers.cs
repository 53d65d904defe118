namespace RAMIToolbox.Logic
{
    /// <summary>
    /// The six RAMI layers, in the order 1..6, and the names derived from them.
    /// </summary>
    public static class RAMILayers
    {
        public static readonly string[] Names = { "Business", "Function", "Information", "Communication", "Integration", "Asset" };

        public static string PackageName(int index) => $"R{index + 1} {Names[index]} Layer";

        public static string DiagramType(string name) => $"RAMI Layers::RAMI {name} Layer";

        public static string MatrixType(string name) => $"RAMI{name}Matrix";

        public static string MatrixClearname(string name) => $"RAMI {name} Matrix";
    }
}
