/*
 * Entry class that EA calls. The constructor sets up the log file and reads the stability setting.
 * EA_Connect then creates the core, the command handler, the menu list and the dockable
 * step-through window, whose callbacks go to the same command handler as the menu. EA_Connect must
 * run before any menu callback, because _commands and _menu are only set there. File open and
 * close are passed on as ActiveRepositoryChanged events.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using EA;
using RAMIToolbox.Logic;
using RAMIToolbox.Properties;
using Toolbox.Core.BaseGUI;
using Toolbox.Core.Events;
using Toolbox.Core.Helpers;
using Toolbox.Core.Interfaces;
using Toolbox.Core.Logic;
using Toolbox.Core.Model;

namespace RAMIToolbox
{
    /// <summary>
    /// The class EA calls: it connects the toolbox, lists its menu and runs the clicked command.
    /// </summary>
    public class RAMIAddIn : IToolboxInfo, IToolboxAddIn
    {
        private const string MenuHeader = "-RAMI Toolbox";
        private CommandHandlerLogic _commands;
        private string[] _menu;

        public IToolboxAddIn AddIn => this;
        public AssemblyInfo Info { get; } = new AssemblyInfo(typeof(RAMIAddIn).Assembly);
        public Logger Logger { get; }
        public StabilityTypes Stability { get; }
        public IToolboxCore Core { get; private set; }
        public App App { get; } = new App();
        public event EventHandler ActiveRepositoryChanged;

        public RAMIAddIn()
        {
            Logger = new Logger(Path.Combine(Info.AssemblyDirectory, "RAMIToolbox.log"));
            // Enum.Parse is case-sensitive here, so the setting must read exactly Alpha, Beta or
            // Release. Any other text throws, and the add-in is not constructed.
            Stability = (StabilityTypes)Enum.Parse(typeof(StabilityTypes), GetAddInSetting("Stability", "Release"));
        }

        // The add-in's own settings: the appSettings of RAMIToolbox.dll.config.
        public string GetAddInSetting(string name, string defaultValue) =>
            ConfigurationManager.OpenExeConfiguration(typeof(RAMIAddIn).Assembly.Location).AppSettings.Settings[name]?.Value ?? defaultValue;

        public string EA_Connect(Repository repository)
        {
            var core = new ToolboxCore(this);
            Core = core;
            _commands = new CommandHandlerLogic(this);
            // The array order is the submenu order, and EA_GetMenuItems filters it by visibility
            // on every request.
            _menu = new[] { Resources.MenuCalculateKPI, Resources.MenuPrizeOptimization, Resources.MenuScheduleProduction,
                Resources.MenuLayoutOptimization, Resources.MenuPredictiveMaintenance, Resources.MenuShowStepThrough,
                Resources.MenuAutomationMLInterface, Resources.MenuSearchComponent, Resources.MenuChangeStepThrough,
                Resources.MenuActivityGrouping, Resources.MenuOPCUAExport, Resources.MenuExportOPC, Resources.MenuMachineCode,
                Resources.MenuCreateAAS, Resources.MenuAbout };
            // The returned object is cast to StepThroughControl, the type whose full name the
            // window was asked to host.
            core.StepThrough = (StepThroughControl)repository.AddWindow(Resources.DockableTitle, typeof(StepThroughControl).FullName);
            core.StepThrough.IsCommandVisible = _commands.IsCommandVisible;
            core.StepThrough.IsCommandEnabled = _commands.IsCommandEnabled;
            core.StepThrough.ExecuteCommand = _commands.ExecuteCommand;
            // The first toggle loads the RAMI config, so the user's first one switches to SPES.
            _commands.ExecuteCommand(Resources.MenuChangeStepThrough);
            return "";
        }

        /// <summary>
        /// Three-level reply: an empty menu name gets the header, the header gets its visible items
        /// as an array, and any other menu gets null.
        /// </summary>
        public object EA_GetMenuItems(Repository repository, string location, string menuName) =>
            menuName == "" ? MenuHeader : menuName == MenuHeader ? _menu.Where(_commands.IsCommandVisible).ToArray() : (object)null;

        /// <summary>
        /// Only isEnabled is set; isChecked keeps whatever value it came in with.
        /// </summary>
        public void EA_GetMenuState(Repository repository, string location, string menuName, string itemName, ref bool isEnabled, ref bool isChecked) =>
            isEnabled = _commands.IsCommandEnabled(itemName);

        public void EA_MenuClick(Repository repository, string location, string menuName, string itemName) =>
            _commands.ExecuteCommand(itemName);

        public void EA_FileOpen(Repository repository) =>
            ActiveRepositoryChanged?.Invoke(this, new ActiveRepositoryChangedEventArgs(true));

        public void EA_FileClose(Repository repository) =>
            ActiveRepositoryChanged?.Invoke(this, new ActiveRepositoryChangedEventArgs(false));
    }
}
