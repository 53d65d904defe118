using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;

namespace RAMIToolbox.Properties
{
    /// <summary>
    /// The strings and the icon of Resources.resx.
    /// </summary>
    internal class Resources
    {
        internal static readonly ResourceManager ResourceManager = new ResourceManager("RAMIToolbox.Properties.Resources", typeof(Resources).Assembly);

        private static string GetString([CallerMemberName] string name = null) => ResourceManager.GetString(name);

        internal static Icon RAMI_Icon => (Icon)ResourceManager.GetObject(nameof(RAMI_Icon));

        internal static string MenuCalculateKPI => GetString();
        internal static string MenuPrizeOptimization => GetString();
        internal static string MenuScheduleProduction => GetString();
        internal static string MenuLayoutOptimization => GetString();
        internal static string MenuPredictiveMaintenance => GetString();
        internal static string MenuShowStepThrough => GetString();
        internal static string MenuAutomationMLInterface => GetString();
        internal static string MenuSearchComponent => GetString();
        internal static string MenuChangeStepThrough => GetString();
        internal static string MenuAbout => GetString();
        internal static string MenuActivityGrouping => GetString();
        internal static string MenuOPCUAExport => GetString();
        internal static string MenuExportOPC => GetString();
        internal static string MenuMachineCode => GetString();
        internal static string MenuCreateAAS => GetString();
        internal static string DockableTitle => GetString();
        internal static string MessageMatrixActive => GetString();
        internal static string MessageMatrixReplace => GetString();
        internal static string MessageMatrixTitle => GetString();
    }
}
