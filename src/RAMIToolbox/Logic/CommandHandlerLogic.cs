/*
 * Routes the host's menu and diagram context-menu commands to handler methods, each stored with
 * optional predicates that decide whether the command is enabled and visible. The host asks
 * IsCommandEnabled and IsCommandVisible for a command name and calls ExecuteCommand with an
 * optional parameter string. Most handlers read the repository's current context selection, walk
 * packages and elements recursively to gather model data, and then show a message, edit the model
 * or write files in the user's Desktop folder. Shared state is small: a repository-open flag kept
 * current by an event, the name of the step-through configuration last loaded, and the
 * repository's BatchAppend flag, which handlers set and reset around their work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using RAMIToolbox.Functions.AutomationML;
using RAMIToolbox.Functions.Export;
using RAMIToolbox.Functions.ProjectCreation;
using RAMIToolbox.Properties;
using Toolbox.Core.BaseGUI;
using Toolbox.Core.Events;
using Toolbox.Core.Helpers;
using Toolbox.Core.Interfaces;
using Toolbox.Core.Model;
using Toolbox.Core.Logic;
using EA;
using Attribute = EA.Attribute;
using DragDropEffects = System.Windows.DragDropEffects;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;




namespace RAMIToolbox.Logic
{
    /// <summary>
    /// Holds the command table and the handlers behind it. The constructor must run before any
    /// query, because it fills the table and subscribes to repository changes.
    /// </summary>
    public class CommandHandlerLogic
    {
        private readonly IDispatcher _dispatcher;
        private IToolboxInfo Toolbox { get; set; }

        private readonly IToolboxCore Core;
        /// <summary>
        /// Either "RAMI" or "SPES" once OnMenuChangeStepThrough has run. Before that it is null, so
        /// the first toggle loads the RAMI configuration.
        /// </summary>
        public string currentDockable;
        /// <summary>
        /// Maps each RAMI layer's diagram type to its matrix type. OnGenerateProperLayer reads it
        /// by position for parameters 1 to 6.
        /// </summary>
        private readonly Dictionary<string, string> _diagMatrixType;
        /// <summary>
        /// Maps a matrix type to a readable name, which is used in the replace-matrix prompt.
        /// </summary>
        private readonly Dictionary<string, string> _matrixTypeClearname;
        private readonly Dictionary<string, string> _diagExplainChapters;
        /// <summary>
        /// Keyed by command name. The values are CommandItem entries that are filled once by
        /// RegisterCommandHandlers.
        /// </summary>
        private readonly Dictionary<string, CommandItem> _commandHandlers = new Dictionary<string, CommandItem>();

        #region Constructor

        /// <summary>
        /// Builds the two layer lookups from RAMILayers.Names, binds to the toolbox's add-in and
        /// core, subscribes to repository changes, and registers every command.
        /// </summary>
        public CommandHandlerLogic(IToolboxInfo toolbox)
        {
            // ToDictionary throws if two layer names produce the same diagram type or the same
            // matrix type, so those must be unique across RAMILayers.Names.
            _diagMatrixType = RAMILayers.Names.ToDictionary(n => RAMILayers.DiagramType(n), n => RAMILayers.MatrixType(n));
            _matrixTypeClearname = RAMILayers.Names.ToDictionary(n => RAMILayers.MatrixType(n), n => RAMILayers.MatrixClearname(n));
            this._dispatcher = new DispatcherWrapper();
            this.Toolbox = toolbox;
            Core = this.Toolbox.AddIn.Core;

           
            // Subscribes before the commands exist, so that IsProjectOpen reflects the repository
            // state from the first query on.
            this.Toolbox.AddIn.ActiveRepositoryChanged += OnActiveRepositoryChanged;
            RegisterCommandHandlers();
            
        }

        #endregion

        #region Methods

        /// <summary>
        /// An unknown command, or one registered without an Enabled predicate, counts as enabled.
        /// Otherwise the predicate is evaluated on every call.
        /// </summary>
        public bool IsCommandEnabled(string command)
        {
            CommandItem c; return !_commandHandlers.TryGetValue(command, out c) || c.Enabled == null || c.Enabled();
        }

        /// <summary>
        /// Follows the same rules as IsCommandEnabled: an unknown command or a missing Visible
        /// predicate counts as visible.
        /// </summary>
        public bool IsCommandVisible(string command)
        {
            CommandItem c; return !_commandHandlers.TryGetValue(command, out c) || c.Visible == null || c.Visible();
        }

        /// <summary>
        /// An unregistered command name is ignored without error. The parameter is passed to the
        /// handler unchanged and defaults to an empty string.
        /// </summary>
        public void ExecuteCommand(string command, string parameter = "")
        {
            CommandItem c;
            if (_commandHandlers.TryGetValue(command, out c)) c.Handler(parameter);
        }

        #endregion

        #region Helper Properties

        /// <summary>
        /// Resolved through the add-in on every access, so it always follows the repository that is
        /// currently loaded.
        /// </summary>
        private Repository Repository => Toolbox.AddIn.App.Repository;

        /// <summary>
        /// Passes straight through to the repository's BatchAppend. Handlers set it to true and
        /// reset it to false in a finally block.
        /// </summary>
        private bool BatchAppend
        {
            get => Repository.BatchAppend;
            set => Repository.BatchAppend = value;
        }

        private AssemblyInfo Info => Toolbox.Info;

        private Logger Logger => Toolbox.Logger;

        /// <summary>
        /// Combines the user's Desktop folder with a file name. For example, "test.csv" becomes the
        /// path of a file with that name directly on the Desktop.
        /// </summary>
        private static string Desktop(string file) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), file);

        /// <summary>
        /// Updated by OnActiveRepositoryChanged and read by IsProjectOpen after the probe succeeds.
        /// </summary>
        private bool IsRepositoryOpen { get; set; } = true;

        public bool IsProjectOpen()
        {
            // Reading Models is a probe; it throws when no repository is loaded, which reports the
            // project as closed.
            try
            {
                _ = Toolbox.AddIn.App.Repository.Models;
                return IsRepositoryOpen;
            }
            catch
            {
                return false;
            }
            
        }

        private bool IsCurrentDiagramOpen { get; set; } = true;

        /// <summary>
        /// Enabled-predicate for diagram commands. It is true only when the repository returns a
        /// current diagram and IsCurrentDiagramOpen is set.
        /// </summary>
        public bool IsDiagramOpen()
        {
            Diagram dia = null;
            try
            {
                // Any exception here, for example when no repository is loaded, is treated as
                // having no diagram.
                dia = Toolbox.AddIn.App.Repository.GetCurrentDiagram();
            }
            catch
            {
                dia = null;
            }


            return dia != null && IsCurrentDiagramOpen;
        }

        private bool IsVisible { get; set; } = true;

        /// <summary>
        /// Visibility predicate shared by the stability tiers. A command shows when the requested
        /// minimum stability compares at or above the toolbox's configured Stability and IsVisible
        /// is set.
        /// </summary>
        private bool CheckMinStability(StabilityTypes minStability = StabilityTypes.Release)
        {
            var stability = Toolbox.Stability;
            return minStability >= stability && IsVisible;
        }

        /// <summary>
        /// Alpha-tier visibility, used by the experimental commands registered below.
        /// </summary>
        private bool IsAlpha() => CheckMinStability(StabilityTypes.Alpha);

        private bool IsBeta() => CheckMinStability(StabilityTypes.Beta);

        private bool IsStable() => CheckMinStability();

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only events carrying ActiveRepositoryChangedEventArgs update the flag. Any other
        /// argument type leaves it unchanged.
        /// </summary>
        private void OnActiveRepositoryChanged(object sender, EventArgs eventArgs)
        {
            var args = eventArgs as ActiveRepositoryChangedEventArgs;
            if (args != null) IsRepositoryOpen = args.IsOpen;
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// Pairs a handler with optional enabled and visible predicates. A null predicate means the
        /// command is always enabled or always visible.
        /// </summary>
        private class CommandItem
        {
            internal readonly Action<string> Handler;
            internal readonly Func<bool> Enabled;
            internal readonly Func<bool> Visible;

            /// <summary>
            /// Both predicates are optional. Registrations pass null explicitly where only
            /// visibility is restricted.
            /// </summary>
            internal CommandItem(Action<string> handler, Func<bool> enabled = null, Func<bool> visible = null)
            {
                this.Handler = handler;
                this.Enabled = enabled;
                this.Visible = visible;
            }
        }

        #endregion

        /// <summary>
        /// Fills the command table once. Dictionary.Add throws on a repeated key, so each resource
        /// menu name and each literal context-menu name must be distinct.
        /// </summary>
        void RegisterCommandHandlers()
        {
            // The menu commands up to here have no enabled predicate and are visible at the
            // release tier.
            _commandHandlers.Add(Resources.MenuCalculateKPI, new CommandItem(OnCalculateKPI, null, IsStable));
            _commandHandlers.Add(Resources.MenuPrizeOptimization, new CommandItem(OnOptimizePrize, null, IsStable));
            _commandHandlers.Add(Resources.MenuScheduleProduction, new CommandItem(OnScheduleProduction, null, IsStable));
            _commandHandlers.Add(Resources.MenuLayoutOptimization, new CommandItem(OnOptimizeLayout, null, IsStable));
            _commandHandlers.Add(Resources.MenuPredictiveMaintenance, new CommandItem(OnPredictiveMaintenance, null, IsStable));
            _commandHandlers.Add(Resources.MenuShowStepThrough, new CommandItem(OnShowStepThrough, null, IsStable));
            _commandHandlers.Add(Resources.MenuAutomationMLInterface, new CommandItem(OnAutomationML));
            // The enabled predicate is IsProjectOpen here, so this command greys out when no
            // repository is loaded.
            _commandHandlers.Add(Resources.MenuSearchComponent, new CommandItem(OnSearchComponent, IsProjectOpen, IsAlpha));
            _commandHandlers.Add(Resources.MenuChangeStepThrough, new CommandItem(this.OnMenuChangeStepThrough, null, IsAlpha));
            _commandHandlers.Add(Resources.MenuAbout, new CommandItem(OnAbout));
            _commandHandlers.Add(Resources.MenuActivityGrouping, new CommandItem(OnActivityGrouping, null, IsAlpha));
            _commandHandlers.Add(Resources.MenuOPCUAExport, new CommandItem(OPCUAExport, null, IsAlpha));
            _commandHandlers.Add(Resources.MenuExportOPC, new CommandItem(OnExportOPC, null, IsAlpha));
            _commandHandlers.Add(Resources.MenuMachineCode, new CommandItem(OnMachineCode, null, IsAlpha));
            _commandHandlers.Add(Resources.MenuCreateAAS, new CommandItem(OnCreateAAS, null, IsAlpha));
            // Diagram-ContextMenu  commands


            _commandHandlers.Add("AddModel", new CommandItem(OnAddModel, IsProjectOpen, IsAlpha));
            // The context-menu commands use literal keys rather than resource strings, so the host
            // must send exactly these names.
            _commandHandlers.Add("CreateStructure", new CommandItem(OnCreateModelStructure, IsProjectOpen, IsAlpha));
            // This is the only command enabled by IsDiagramOpen, because it works on the current
            // diagram.
            _commandHandlers.Add("GenerateProperLayer", new CommandItem(OnGenerateProperLayer, IsDiagramOpen, IsStable));
            _commandHandlers.Add("AllocateItems", new CommandItem(OnAllocateItems, IsProjectOpen, IsAlpha));
            _commandHandlers.Add("RefineItems", new CommandItem(OnRefineItems, IsProjectOpen, IsAlpha));
        }

        /// <summary>
        /// For a selected element, shows one message box per attribute with its name and alias. For
        /// any other selection it shows a prompt to select a class.
        /// </summary>
        void OPCUAExport(string parameter)
        {
            if (Repository.GetContextItemType() == ObjectType.otElement)
            {
                foreach (EA.Attribute attributeable in Repository.GetContextObject().Attributes)
                {
                    System.Windows.MessageBox.Show(attributeable.Name + " " + attributeable.Alias);
                }
            }
            else
                System.Windows.MessageBox.Show("Selecet a Class");
        }
        /// <summary>
        /// Opens the AutomationML window without blocking the caller.
        /// </summary>
        void OnAutomationML(string parameter)
        {
            AutomationML autml = new AutomationML();
            autml.Show();
        }


        #region EA Dockable Menu
        /// <summary>
        /// Brings up the add-in's dockable window by its title, then logs the call.
        /// </summary>
        void OnShowStepThrough(string parameter)
        {
            Repository.ShowAddinWindow(Resources.DockableTitle);
            Logger.Info($">>> {Toolbox.Info.GetCurrentMethod()} ");
        }

        /// <summary>
        /// Collects every Action nested at any depth under the selected element. It then lays them
        /// out in a row on a new diagram in that element's package and opens the diagram.
        /// Non-element selections do nothing.
        /// </summary>
        void OnActivityGrouping(string parameter)
        {
            if (Repository.GetContextItemType() == ObjectType.otElement)
            {
                List<Element> actions = new List<Element>();
                Element selectedElement = Repository.GetContextObject();
                findActions(ref actions, selectedElement);
                Package p = Repository.GetPackageByID(selectedElement.PackageID);
                // The second argument is the diagram type, qualified by its MDG technology. The
                // diagram is saved before objects are added.
                Diagram d = p.Diagrams.AddNew("Functional Grouping", "RAMI Layers::RAMI Function Layer");
                d.Update();
                // Horizontal cursor. Each object is 100 units wide, followed by a 30-unit gap.
                int x = 30;
                var l = "";
                foreach (Element a in actions)
                {
                    // The position string for the first action is "l=30;r=130;t=30;b=100;", and
                    // the next one starts at l=160. Every object spans the same vertical band from
                    // 30 to 100.
                    l = "l=" + x.ToString() + ";r=" + (x + 100).ToString() + ";t=30;b=100;";
                    x += 130;
                    EA.DiagramObject dia_el = d.DiagramObjects.AddNew(l, "");
                    dia_el.ElementID = a.ElementID;
                    dia_el.Update();
                }
                d.Update();
                Repository.OpenDiagram(d.DiagramID);
            }
        }

        /// <summary>
        /// Depth-first walk over child elements. A matching Action is added before its own children
        /// are searched, so the list is in pre-order.
        /// </summary>
        void findActions(ref List<Element> actions, Element selectedElement)
        {
            foreach (Element e in selectedElement.Elements)
            {
                if (e.Type == "Action")
                {
                    actions.Add(e);
                }
                findActions(ref actions, e);
            }
        }


        /// <summary>
        /// Sorts the elements of a package and of all its sub-packages into three lists. Elements
        /// nested under other elements are not visited, only those directly in a package.
        /// </summary>
        void findElements(ref List<Element> operatorelements, ref List<Element> timeelements, ref List<Element> databaseelements, Package selectedElement)
        {
            foreach (Element e in selectedElement.Elements)
            {
                // The three tests are independent, so an element that matches more than one goes
                // into each matching list.
                if (e.Stereotype == "BusinessEntity")
                {
                    operatorelements.Add(e);
                }
                if (e.Type == "Activity")
                {
                    timeelements.Add(e);
                }
                if (e.Type == "Note")
                {
                    databaseelements.Add(e);
                }

            }
            // Recurses through sub-packages, so the lists cover the whole package tree below the
            // starting package.
            foreach (Package p in selectedElement.Packages)
            {
                findElements(ref operatorelements, ref timeelements, ref databaseelements, p);
            }
        }

        /// <summary>
        /// Treats the context object as a package, gathers elements with findElements, and reports
        /// four figures: the production operator share, total activity time, emergency maintenance
        /// rate and downtime.
        /// </summary>
        void OnCalculateKPI(string parameter)
        {
            Package selectedElement = Repository.GetContextObject();
            List<Element> operatorelements = new List<Element>();
            List<Element> timeelements = new List<Element>();
            List<Element> databaseelements = new List<Element>();
            findElements(ref operatorelements, ref timeelements, ref databaseelements, selectedElement);
            TaggedValue t;
            int totalop = 0;
            int prodop = 0;
            int time = 0;
            string maintanance = "";
            string downtime = "";


            // Sums the Employees tag over all BusinessEntity elements. Only elements named exactly
            // "Production" also add to the production count.
            foreach (Element el in operatorelements)
            {
                t = el.TaggedValues.GetByName("Employees");
                totalop += Convert.ToInt32(t.Value);
                if (el.Name == "Production")
                {
                    prodop += Convert.ToInt32(t.Value);
                }
            }
            // A missing or non-numeric Time tag is skipped, so that activity adds nothing to the
            // total.
            foreach (Element el in timeelements)
            {
                try
                {
                    t = el.TaggedValues.GetByName("Time");
                    time += Convert.ToInt32(t.Value);
                }
                catch { }

            }
            // Downtime and EMR are overwritten by each Note, so the last Note that has the tag
            // supplies the value. Missing tags leave the previous value in place.
            foreach (Element el in databaseelements)
            {
                try
                {
                    t = el.TaggedValues.GetByName("Downtime");
                    downtime = t.Value;
                }
                catch { }
                try
                {
                    t = el.TaggedValues.GetByName("EMR");
                    maintanance = t.Value;
                }
                catch { }

            }

            // Integer percentage, truncated. For example, 3 production operators out of 12 gives
            // 3*100/12 = 25%. With no operators at all, the share is 0%.
            System.Windows.MessageBox.Show("Number of operators in the factory: " + (totalop == 0 ? 0 : (prodop * 100) / totalop).ToString() + "%\nE2E production time: " + time.ToString() + " min\nEmergency Maintenance Rate: " + maintanance + "\nDowntime: " + downtime + " min");
        }

        /// <summary>
        /// Displays the eight pricing parameters of a selected BusinessEntity. Other stereotypes
        /// produce no message.
        /// </summary>
        void OnOptimizePrize(string parameter)
        {
            Element selectedElement = Repository.GetContextObject();
            if (selectedElement.Stereotype == "BusinessEntity")
            {
                // If any of the eight tags is missing, the dereference throws and the user is told
                // so.
                try
                {
                    TaggedValue cost = selectedElement.TaggedValues.GetByName("unit_cost");
                    TaggedValue a_q = selectedElement.TaggedValues.GetByName("a_q");
                    TaggedValue b_q = selectedElement.TaggedValues.GetByName("b_q");
                    TaggedValue k = selectedElement.TaggedValues.GetByName("k");
                    TaggedValue price_max = selectedElement.TaggedValues.GetByName("price_max");
                    TaggedValue price_step = selectedElement.TaggedValues.GetByName("price_step");
                    TaggedValue q_0 = selectedElement.TaggedValues.GetByName("q_0");
                    TaggedValue T = selectedElement.TaggedValues.GetByName("T");

                    System.Windows.MessageBox.Show("Time steps in the price schedule: T = " + T.Value + "\nMaximum valid price, dollars: price_max = " + price_max.Value + "\nMinimum valid price change, dollars: price_step = " + price_step.Value + "\nIntercept in the demand function q_t: q_0 = " + q_0.Value + "\nSlope in the demand function, q_t: k = " + k.Value + "\nProduct production cost, dollars: unit_cost = " + cost.Value + "\nResponse coefficient for price increase : a_q = " + a_q.Value + "\nResponse coefficient for price decrease: b_q = " + b_q.Value); 
                }
                catch
                {
                    System.Windows.MessageBox.Show("The Business Entity needs the tags T, price_max, price_step, q_0, k, unit_cost, a_q and b_q.");
                }
            }
        }

        /// <summary>
        /// Finds the elements reached through "trace" connectors from every Machine in the package
        /// tree. It adds the connector's supplier, not the machine itself.
        /// </summary>
        void findMachines(ref List<Element> machines, Package selectedElement)
        {
            foreach (Element e in selectedElement.Elements)
            {
                if (e.Stereotype == "Machine")
                {
                    foreach (Connector c in e.Connectors)
                    {
                        // A machine with several trace connectors contributes several elements,
                        // and the same supplier can appear more than once.
                        if (c.Stereotype == "trace")
                        {
                            machines.Add(Repository.GetElementByID(c.SupplierID));
                        }
                    }

                }
            }
            foreach (Package p in selectedElement.Packages)
            {
                findMachines(ref machines, p);
            }

        }

        /// <summary>
        /// Writes one CSV row per traced machine element: a 1-based index, length, width, X and Y
        /// clearance, and a rounded size. The result goes to test.csv on the Desktop.
        /// </summary>
        void OnOptimizeLayout(string parameter)
        {
            Package selectedElement = Repository.GetContextObject();
            List<Element> machines = new List<Element>();
            findMachines(ref machines, selectedElement);
            StringBuilder csv = new StringBuilder();
            string length = "";
            string width = "";
            string distancex = "";
            string distancey = "";
            string size = "";

            // The loop index starts at 1 so it can serve directly as the row number in the first
            // CSV column.
            for (int i = 1; i <= machines.Count; i++)

            {
                // Reads attribute default values by exact name. The four variables live outside
                // the loop, so an attribute missing on one machine keeps the value from the
                // machine before it.
                foreach (Attribute var in machines[i - 1].Attributes)
                {
                    if (var.Name == "Length")
                    {
                        length = var.Default;
                    }
                    if (var.Name == "Width")
                    {
                        width = var.Default;
                    }
                    if (var.Name == "Clearance X")
                    {
                        distancex = var.Default;
                    }
                    if (var.Name == "Clearance Y")
                    {
                        distancey = var.Default;
                    }
                }
                // Rounds each dimension down to a multiple of 10 and then adds 10. For example,
                // length 123 and width 80 give "130 x 90". An empty or non-numeric value throws in
                // Convert.ToInt32.
                size = (Convert.ToInt32(length) - Convert.ToInt32(length) % 10 + 10).ToString() + " x " + (Convert.ToInt32(width) - Convert.ToInt32(width) % 10 + 10).ToString();
                string newLine = string.Format("{0},{1},{2},{3},{4},{5}", i, length, width, distancex, distancey, size);
                csv.AppendLine(newLine);
            }

            // Overwrites any existing test.csv. An empty machine list writes an empty file.
            File.WriteAllText(Desktop("test.csv"), csv.ToString());
        }
        /// <summary>
        /// Collects the integer Group tag of every Machine or Process element across the package
        /// tree. Each element adds one entry per Group tag it has.
        /// </summary>
        void findGroups(ref List<int> groups, Package selectedElement)
        {
            foreach (Element e in selectedElement.Elements)
            {
                if (e.Stereotype == "Machine" || e.Stereotype == "Process")
                    foreach (TaggedValue t in e.TaggedValues)
                    {
                        if (t.Name == "Group")
                        {
                            groups.Add(Convert.ToInt32(t.Value));
                        }
                    }
            }

            foreach (Package p in selectedElement.Packages)
            {
                findGroups(ref groups, p);
            }
        }

        /// <summary>
        /// Counts elements in groups 1, 2 and 3. It then builds two Python-style list literals and
        /// substitutes them, together with the total count, into initialize_env.py on the Desktop.
        /// </summary>
        void OnScheduleProduction(string parameter)
        {
            Package selectedElement = Repository.GetContextObject();
            List<int> groups = new List<int>();
            findGroups(ref groups, selectedElement);
            int group1 = 0;
            int group2 = 0;
            int group3 = 0;
            // Values other than 1, 2 or 3 are counted in groups.Count but appear in neither array.
            foreach (var e in groups)
            {
                if(e == 1)
                {
                    group1++;
                }
                if (e == 2)
                {
                    group2++;
                }
                if (e == 3)
                {
                    group3++;
                }
            }
            // Group 2 comes first, then group 1, then group 3. For group1=2, group2=1 and
            // group3=1, processArray becomes "[2, 1, 1, 3]" and entityArray becomes "[0], [1, 2],
            // [3]".
            var processArray = new StringBuilder("[");
            var entityArray = new StringBuilder("[");
            int dl =0;
            // The index dl runs continuously across all three loops. The first item overall, at dl
            // == 0, is the only one written without a leading comma in processArray.
            for (dl=0; dl< group2; dl++)
            {
                if(dl == 0)
                {
                    processArray.Append("2");
                    entityArray.Append(dl.ToString());
                }
                else
                {
                    processArray.Append(", 2");
                    entityArray.Append(", " + dl.ToString());
                }
            }
            entityArray.Append("], [");
            // Within each sub-list of entityArray, the first index, here dl == group2, is written
            // without a comma. This keeps every bracket pair well formed even when a group is
            // empty.
            for (dl = group2; dl < group2+group1; dl++)
            {
                processArray.Append(dl == 0 ? "1" : ", 1");
                if (dl == group2)
                {
                    entityArray.Append(dl.ToString());
                }
                else
                {
                    entityArray.Append(", " + dl.ToString());
                }
            }
            entityArray.Append("], [");
            for (dl = group1+group2; dl < group2 + group1+ group3; dl++)
            {
                processArray.Append(dl == 0 ? "3" : ", 3");
                if (dl == group2 + group1)
                {
                    entityArray.Append(dl.ToString());
                }
                else
                {
                    entityArray.Append(", " + dl.ToString());
                }
            }
            processArray.Append("]");
            entityArray.Append("]");

            // The placeholders are kept in a template copy made on the first run, so every run
            // fills them from the current model.
            if (!File.Exists(Desktop("initialize_env.template.py")))
                File.Copy(Desktop("initialize_env.py"), Desktop("initialize_env.template.py"));
            string text = File.ReadAllText(Desktop("initialize_env.template.py"));
            // Placeholders are replaced as plain text. Every occurrence of each marker is
            // replaced, and the result overwrites initialize_env.py.
            text = text.Replace("CREATEACTUALNUMBER", groups.Count.ToString());
            text = text.Replace("CREATEORDERCOUNT", entityArray.ToString());
            text = text.Replace("CREATENUMBEROFGROUPS", processArray.ToString());
            File.WriteAllText(Desktop("initialize_env.py"), text);
        }

        /// <summary>
        /// Returns the text of the first node that matches /settings/&lt;name&gt;. It returns an
        /// empty string when nothing matches or when the expression cannot be compiled.
        /// </summary>
        private static string ReadValueFromXML(XPathDocument doc, XPathNavigator nav, string pstrValueToRead)
        {   // function to read an element's value
            try    // catch errors
            {
                XPathExpression expr = nav.Compile("/settings/" + pstrValueToRead);  // create XPath expression
                XPathNodeIterator x = nav.Select(expr);
                while (x.MoveNext())   // read element
                {
                    return x.Current.Value;  // return value
                }
                return string.Empty;   // element not found
            }
            catch
            {
                return string.Empty;  // error return
            }
        }

        /// <summary>
        /// Sets /settings/&lt;name&gt; in the Desktop Settings.xml to the given value and creates
        /// the element under the root if it is absent. Any failure, including a name that is not a
        /// valid XPath step or element name, returns false.
        /// </summary>
        private static bool WriteValueTOXML(string pstrValueToWrite, string Value)
        {

            try
            {

                /// Read the File in XmlTextReader
                XmlTextReader xtrDoc = new XmlTextReader(Desktop("Settings.xml"));
                // Setting XmlResolver to null stops the reader from resolving external references
                // such as DTDs while loading.
                xtrDoc.XmlResolver = null;

                /// Create XmlDocument
                XmlDocument xdDoc = new XmlDocument();

                /// Load the File
                xdDoc.Load(xtrDoc);

                /// Close the assoicated file
                xtrDoc.Close();

                XmlNode xnModifyNode;

                /// Get the root element of this document
                XmlElement xeRoot = xdDoc.DocumentElement;

                /// node search parameter using XPath
                xnModifyNode = xeRoot.SelectSingleNode("/settings/" + pstrValueToWrite);

                // A missing node is appended as a new child of the document element, whatever that
                // element's name is.
                if (xnModifyNode == null)
                {
                    // node does not exist. We need to create it.
                    var nav = xeRoot.CreateNavigator();
                    // The navigator's AppendChild writer adds the node only when it is closed, so
                    // Close must come before Save.
                    XmlWriter writer = nav.AppendChild();
                    writer.WriteElementString(pstrValueToWrite, Value);
                    writer.Close();
                }
                else
                {
                    xnModifyNode.InnerText = Value;

                }

                /// Save the Node
                xdDoc.Save(Desktop("Settings.xml"));

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Collects every Machine or Process element that carries a PA tag, across the package
        /// tree. An element with several PA tags is added once per tag.
        /// </summary>
        void findMaintenance(ref List<Element> maintenances , Package selectedElement)
        {
            foreach (Element e in selectedElement.Elements)
            {
                if (e.Stereotype == "Machine" || e.Stereotype == "Process")
                    foreach (TaggedValue t in e.TaggedValues)
                    {
                        if (t.Name == "PA")
                        {
                            maintenances.Add(e);
                        }
                    }
            }

            foreach (Package p in selectedElement.Packages)
            {
                findMaintenance(ref maintenances, p);
            }
        }

        /// <summary>
        /// Takes the first element found by findMaintenance. For each element at the far end of its
        /// connectors, it writes every tag name and value into the Desktop Settings.xml, then
        /// reports whether all writes succeeded.
        /// </summary>
        void OnPredictiveMaintenance(string parameter)
        {
            Package selectedElement = Repository.GetContextObject();
            List<Element> maintenances = new List<Element>();
            findMaintenance(ref maintenances, selectedElement);
            XPathDocument doc = new XPathDocument(Desktop("Settings.xml"));
            XPathNavigator nav = doc.CreateNavigator();
            bool exported = true;
            // Only maintenances[0] is used. Its connectors are followed to their supplier element,
            // which is the element whose tags are exported.
            foreach (Connector c in maintenances[0].Connectors)
            {
                foreach (TaggedValue t in Repository.GetElementByID(c.SupplierID).TaggedValues)
                {
                    // Each call reloads and saves the settings file. A failed write is reported
                    // below.
                    exported &= WriteValueTOXML(t.Name, t.Value);
                }
            }
            
            System.Windows.MessageBox.Show(exported ? "Paramters exported!" : "Not all paramters could be exported!");

        }
        /// <summary>
        /// For a selected "Functional Group" element, picks the motor from the bundled AML library
        /// whose maximum speed is closest to the element's requested rpm, among motors whose power
        /// is not above the requested power. It then writes that motor's name and figures onto the
        /// element at the end of its trace connector.
        /// </summary>
        void OnSearchComponent(string parameter)
        {
            if (Repository.GetContextItemType() == ObjectType.otElement)
            {
                Element el = Repository.GetContextObject();
                if (el.Stereotype == "Functional Group")
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(Path.Combine(Info.AssemblyDirectory, "SiemensEnginesLib.aml"));
                    Dictionary<string, int> speeds = new Dictionary<string, int>();
                    Dictionary<string, double> powers = new Dictionary<string, double>();
                    Dictionary<string, int> heights = new Dictionary<string, int>();
                    // With "." as the decimal separator, "7.5" parses as 7.5 under any system
                    // culture. The same provider formats the power value written back.
                    var provider = new NumberFormatInfo();
                    provider.NumberDecimalSeparator = ".";   /* . is default */
                    provider.NumberGroupSeparator = ",";
                    // Walks SystemUnitClassLib, then SystemUnitClass, then InternalElement, then
                    // Attribute. The InternalElement's Name attribute is the dictionary key, and
                    // each child of a matching Attribute supplies the value.
                    foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                    {
                        if (node.Name == "SystemUnitClassLib")
                        {
                            foreach (XmlNode node2 in node.ChildNodes)
                            {
                                if (node2.Name == "SystemUnitClass")
                                {
                                    foreach (XmlNode node3 in node2.ChildNodes)
                                    {
                                        if (node3.Name == "InternalElement")
                                        {
                                            foreach (XmlNode node4 in node3.ChildNodes)
                                            {
                                                if (node4.Name == "Attribute")
                                                {
                                                    if (node4.Attributes["Name"]?.InnerText == "Speed max")
                                                    {
                                                        foreach (XmlNode node5 in node4.ChildNodes)
                                                        {
                                                            // Dictionary.Add throws if two InternalElements
                                                            // share a name, or if a matching Attribute has more
                                                            // than one child node.
                                                            speeds.Add(node3.Attributes["Name"]?.InnerText, Convert.ToInt32(node5.InnerText));
                                                        }
                                                    }
                                                }
                                                if (node4.Name == "Attribute")
                                                {
                                                    if (node4.Attributes["Name"]?.InnerText == "Power max")
                                                    {
                                                        foreach (XmlNode node5 in node4.ChildNodes)
                                                        {
                                                            powers.Add(node3.Attributes["Name"]?.InnerText, Convert.ToDouble(node5.InnerText, provider));
                                                        }
                                                    }
                                                }
                                                if (node4.Name == "Attribute")
                                                {
                                                    if (node4.Attributes["Name"]?.InnerText == "Height")
                                                    {
                                                        foreach (XmlNode node5 in node4.ChildNodes)
                                                        {
                                                            heights.Add(node3.Attributes["Name"]?.InnerText, Convert.ToInt32(node5.InnerText));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                    // Defaults of 0 mean that a missing tag makes rotation 0, which favours the
                    // slowest motor, and that the power filter is skipped.
                    int rotation = 0;
                    double power = 0;
                    foreach (TaggedValue tag in el.TaggedValues)
                    {
                        if(tag.Name == "Speed max (rpm)")
                        {
                            rotation = Convert.ToInt32(tag.Value);
                        }
                        if (tag.Name == "Power max (kW)")
                        {
                            power = Convert.ToDouble(tag.Value, provider);
                        }
                    }
                    // Filters through the powers map. Motors faster than power allows are removed
                    // from speeds. For example, with power 5.5 a motor rated 7.5 is dropped.
                    if (power != 0)
                    {
                        foreach (var pow in powers)
                        {
                            if (pow.Value > power)
                            {
                                speeds.Remove(pow.Key);
                            }
                        }
                    }

                    // Picks the speed closest to the requested rpm. On a tie, the first in
                    // dictionary order wins. An empty set gives a default pair with a null key.
                    KeyValuePair <string, int> closestspeed = speeds.OrderBy(e => Math.Abs(e.Value - rotation)).FirstOrDefault();
                    Connector c = null;
                    // The last "trace" connector wins.
                    foreach(Connector con in el.Connectors)
                    {
                        if(con.Stereotype == "trace")
                        {
                            c = con;
                        }
                    }
                    // Without a trace connector or a motor within the power, nothing is changed.
                    if (c == null || closestspeed.Key == null)
                    {
                        Logger.Error($"!! {Info.GetCurrentMethod()}: no trace connector or no motor within the power for {el.Name} !!");
                        return;
                    }
                    // The supplier end of the last trace connector receives the chosen motor's
                    // name and tags. The target must already have all three tags.
                    Element new_el = Repository.GetElementByID(c.SupplierID);
                    new_el.Name = closestspeed.Key;
                    TaggedValue tagval = new_el.TaggedValues.GetByName("Speed max (rpm)");
                    tagval.Value = speeds[closestspeed.Key].ToString();
                    tagval.Update();
                    new_el.TaggedValues.Refresh();
                    tagval = new_el.TaggedValues.GetByName("Power max (kW)");
                    // Formatted with the "." provider so that the stored value reads the same way
                    // it is parsed above.
                    tagval.Value = powers[closestspeed.Key].ToString(provider);
                    tagval.Update();
                    new_el.TaggedValues.Refresh();
                    tagval = new_el.TaggedValues.GetByName("Height");
                    // A motor without a Height attribute in the library gets the value "0".
                    try
                    {
                        tagval.Value = heights[closestspeed.Key].ToString();
                    }
                    catch
                    {
                        tagval.Value = "0";
                    }
                    tagval.Update();
                    new_el.TaggedValues.Refresh();
                    new_el.Update();
                }
            }
            Logger.Info($">>> {Toolbox.Info.GetCurrentMethod()} ");
        }
        /// <summary>
        /// Switches the step-through dockable between the RAMI and SPES configurations. The file
        /// names come from add-in settings, with defaults, and are resolved in the assembly folder.
        /// </summary>
        void OnMenuChangeStepThrough(string parameter)
        {
            if(currentDockable == "RAMI")
            {
                // Loads SPES only when RAMI is current, so the first call after construction,
                // while the field is still null, loads RAMI.
                Core.UpdateStepThroughDockable(Path.Combine(Info.AssemblyDirectory, Toolbox.AddIn.GetAddInSetting("StepThroughSPESConfig", "RAMIStepThroughSPES.xml")));
                currentDockable = "SPES";
            }
            else
            {
                Core.UpdateStepThroughDockable(Path.Combine(Info.AssemblyDirectory, Toolbox.AddIn.GetAddInSetting("StepThroughConfig", "RAMIStepThrough.xml")));
                currentDockable = "RAMI";
            }
        }

        /// <summary>
        /// Opens the project-structure form without blocking and with BatchAppend set.
        /// </summary>
        void OnCreateModelStructure(string obj)
        {
            if (!(IsProjectOpen()))
                return;
            try
            {
                // Show returns immediately, so the finally block resets BatchAppend as soon as the
                // form is open. Work done later from the form runs without it.
                BatchAppend = true;

                ProjectFactoryForm PFF = new ProjectFactoryForm(Toolbox, Repository);
                PFF.Show();
            }
            catch (Exception ex)
            {
                Logger.Error($"!! Exception at {Info.GetCurrentMethod()}: {ex.Message} !!");
            }
            finally
            {
                BatchAppend = false;
                Logger.Info($">>> {Info.GetCurrentMethod()} ");
            }
        }

        /// <summary>
        /// Keeps the open model-kind window so that repeated AddModel commands do not open a second
        /// one.
        /// </summary>
        BaseGUI.SelectModelKinds selectModelKinds;

        /// <summary>
        /// Opens the model-kind selection window for the given parameter, unless one is already
        /// visible.
        /// </summary>
        void OnAddModel(string parameter)
        {
            if (!(IsProjectOpen()))
                return;
            try
            {
                BatchAppend = true;

                // A new window is created only when none exists or the previous one has been
                // hidden or closed. Otherwise the call does nothing.
                if (selectModelKinds == null || !(selectModelKinds.IsVisible))
                {
                    selectModelKinds = new BaseGUI.SelectModelKinds();
                    selectModelKinds.initCreateDiagramWindow(parameter, Toolbox);
                    selectModelKinds.Show();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"!! Exception at {Info.GetCurrentMethod()}: {ex.Message} !!");
            }
            finally
            {
                BatchAppend = false;
                Logger.Info($">>> {Info.GetCurrentMethod()} ");
            }
        }

        /// <summary>
        /// Runs the core item transformation over all subsequent diagrams and package elements,
        /// with levels identified by the pattern ^R(\d).
        /// </summary>
        void OnAllocateItems(string parameter)
        {
            try
            {
                BatchAppend = true;
                // The static pattern must be set before TransformItems. It takes the single digit
                // after a leading R, so an identifier beginning "R3" yields level 3.
                CoreElementLogic.LevelIdRegEx = @"^R(\d)";
                Toolbox.AddIn.Core.TransformItems(new TransformBaseParams(parameter), CrawlStrategy.AllSubSequentDiagramsAndPackageElements, @"^R(\d)");
            }
            catch (Exception ex)
            {
                Logger.Error($"!! Exception at {Info.GetCurrentMethod()}: {ex.Message} !!");
            }
            finally
            {
                BatchAppend = false;
                Logger.Info($">>> {Info.GetCurrentMethod()} ");
            }
        }

        /// <summary>
        /// Makes the same core call as OnAllocateItems, with the same crawl strategy and level
        /// pattern. Only the parameter from the host differs.
        /// </summary>
        void OnRefineItems(string parameter)
        {
            try
            {
                BatchAppend = true;
                CoreElementLogic.LevelIdRegEx = @"^R(\d)";
                Toolbox.AddIn.Core.TransformItems(new TransformBaseParams(parameter), CrawlStrategy.AllSubSequentDiagramsAndPackageElements, @"^R(\d)");
            }
            catch (Exception ex)
            {
                Logger.Error($"!! Exception at {Info.GetCurrentMethod()}: {ex.Message} !!");
            }
            finally
            {
                BatchAppend = false;
                Logger.Info($">>> {Info.GetCurrentMethod()} ");
            }
        }


        /// <summary>
        /// Delegates to ExportOPCLogic and then logs the call.
        /// </summary>
        void OnExportOPC(string parameter)
        {

            ExportOPCLogic.ExportOPCModel();
            Logger.Info($">>> {Toolbox.Info.GetCurrentMethod()} ");

        }
        /// <summary>
        /// Constructing ExportMachineCode with the repository is the whole action; the instance is
        /// not kept.
        /// </summary>
        void OnMachineCode(string parameter)
        {
            new ExportMachineCode(Repository);
            Logger.Info($">>> {Toolbox.Info.GetCurrentMethod()} ");
        }

        #endregion
        /// <summary>
        /// Shows the modal About dialog with the product name, description, assembly version and
        /// icon.
        /// </summary>
        void OnAbout(string parameter)
        {
            var aboutForm = new AboutForm("RAMI Toolbox", "The RAMI Toolbox is a MDG Technology which helps building RAMI 4.0 Models.",
                $"Version: {Info.AssemblyVersion}", "support@toolbox.example", "Alex Author, Sam Writer & Chris Developer", Resources.RAMI_Icon);
                aboutForm.ShowDialog();
        }
        #region Creation
        /// <summary>
        /// Shows the current method's name in a message box, within the same BatchAppend and
        /// logging bracket as the other handlers.
        /// </summary>
        void OnCreateAAS(string param)
        {
            // Suppress UI…
            try
            {
                BatchAppend = true;
                System.Windows.Forms.MessageBox.Show(Info.GetCurrentMethod());
            }
            catch (Exception ex)
            {
                Logger.Error($"!! Exception at {Info.GetCurrentMethod()}: {ex.Message} !!");
            }
            finally
            {
                BatchAppend = false;
                Logger.Info($">>> {Info.GetCurrentMethod()} ");
            }
        }


        /// <summary>
        /// Puts a layer matrix into the current diagram. The parameter "1" to "6" selects the
        /// layer, any other number opens a matrix picker, and non-numeric text does nothing. Any
        /// existing matrix is replaced only after the user confirms.
        /// </summary>
        void OnGenerateProperLayer(string param)
        {
            try
            {
                BatchAppend = true;

                // Returning here still runs the finally block, so BatchAppend is reset and the
                // call is logged.
                if(!Int32.TryParse(param, out int val))
                    return;

                var diag = Repository.GetCurrentDiagram();
                if (diag == null )
                    return;

                string diagType = "";    
                // Numbers outside 1 to 6 ask the user for a matrix type. Cancelling the dialog
                // ends the command without changes.
                if(val < 1 || val > 6)
                {
                    var selectMatrix = new BaseGUI.SelectMatrixForm();
                    var result = selectMatrix.ShowDialog();
                    if (result == DialogResult.Cancel)
                        return;

                    diagType = selectMatrix.MatrixType;
                }
                else
                {
                    // Takes the val-th entry of the layer map. For example, "2" selects the matrix
                    // type paired with the second diagram type in enumeration order.
                    diagType = _diagMatrixType.ElementAt(val - 1).Value;
                }

                // An empty string means the diagram has no matrix yet, so the code skips straight
                // to creation.
                var matrixType = global::Toolbox.Core.Logic.MatrixLogic.CheckForExistingMatrix(Repository, diag.DiagramGUID);
                if (matrixType != "")
                {
                    _matrixTypeClearname.TryGetValue(matrixType, out var oldMatrixName);
                    _matrixTypeClearname.TryGetValue(diagType, out var newMatrixName);

                    // Falls back to the raw matrix type when no readable name is known, so the
                    // prompt can still name the current matrix.
                    if (string.IsNullOrEmpty(oldMatrixName))
                        oldMatrixName = matrixType;

                    // Without a readable name for the new type, the existing matrix is not removed
                    // and no prompt is shown before creation.
                    if (!string.IsNullOrEmpty(oldMatrixName) && !string.IsNullOrEmpty(newMatrixName))
                    {
                        var sb = new StringBuilder();
                        sb.AppendLine(string.Format(Resources.MessageMatrixActive, oldMatrixName));
                        sb.AppendLine(string.Format(Resources.MessageMatrixReplace, newMatrixName));
                                            
                        if (System.Windows.MessageBox.Show(sb.ToString(), Resources.MessageMatrixTitle, MessageBoxButton.YesNo) == MessageBoxResult.No)
                            return;

                        // remove previous matrix
                        global::Toolbox.Core.Logic.MatrixLogic.RemoveExistingMatrixFromDiagram(Repository, diag.DiagramID, diag.DiagramGUID);
                    }
                }

                // The diagram is closed while the matrix is created and reopened afterwards, so
                // the user sees the updated content.
                Repository.CloseDiagram(diag.DiagramID);
                global::Toolbox.Core.Logic.MatrixLogic.CreateMatrixInDiagram(Repository, diag, diagType);
                Repository.OpenDiagram(diag.DiagramID);
            }
            catch (Exception ex)
            {
                Logger.Error($"!! Exception at {Info.GetCurrentMethod()}: {ex.Message} !!");
            }
            finally
            {
                BatchAppend = false;
                Logger.Info($">>> {Info.GetCurrentMethod()} ");
            }
        }

        #endregion


    }
}
