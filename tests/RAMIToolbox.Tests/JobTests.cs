/*
 * Tests the add-in's menu through the same calls that the host makes: which commands each
 * stability level lists, which are enabled while the model is closed, and what the production,
 * layout, component search, grouping and machine code commands write into files or the model. Each
 * test builds its own Host, so every test starts from the unchanged sample model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using EA;
using RAMIToolbox.Functions.Export;
using Toolbox.Core.Logic;
using Xunit;

namespace RAMIToolbox.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Within the "-RAMI Toolbox" submenu the add-in answers with an array of item names.
        /// </summary>
        private string[] Menu(Host host) => (string[])host.AddIn.EA_GetMenuItems(host.Repository, "MainMenu", "-RAMI Toolbox");

        /// <summary>
        /// The flags start as enabled and unchecked, so an item that the add-in leaves alone counts
        /// as enabled.
        /// </summary>
        private bool Enabled(Host host, string item)
        {
            bool enabled = true, isChecked = false;
            host.AddIn.EA_GetMenuState(host.Repository, "MainMenu", "-RAMI Toolbox", item, ref enabled, ref isChecked);
            return enabled;
        }

        [Fact]
        public void MenuShowsAlphaCommandsOnlyFromAlpha()
        {
            var host = new Host("Release");
            // At the top level the add-in returns the single submenu name as a plain string, not
            // as an array.
            Assert.Equal("-RAMI Toolbox", host.AddIn.EA_GetMenuItems(host.Repository, "MainMenu", ""));
            Assert.Equal(new[] { "Calculate KPI", "Prize Optimization", "Schedule Production", "Layout Optimization", "Predictive Maintenance",
                "Show Step Through", "AutomationML Interface", "About" }, Menu(host));
            // Release lists eight commands, while Alpha lists fifteen, so seven items are held
            // back outside Alpha.
            Assert.Equal(15, Menu(new Host("Alpha")).Length);
        }

        [Fact]
        public void SearchComponentIsDisabledWhileTheRepositoryIsClosed()
        {
            var host = new Host();
            Assert.True(Enabled(host, "Search Component"));
            // Once the file is closed, a model command such as Search Component turns off, while
            // About, which needs no model, stays on.
            host.AddIn.EA_FileClose(host.Repository);
            Assert.False(Enabled(host, "Search Component"));
            Assert.True(Enabled(host, "About"));
        }

        [Fact]
        public void ScheduleProductionFillsThePlaceholders()
        {
            var host = new Host();
            // The template goes into the working folder that Host made the desktop; in the first
            // expectation groups holds one number for each of the four elements, matching n = 4,
            // and order spreads the indices 0 to 3 over three lists.
            File.WriteAllText(Host.Desktop("initialize_env.py"), "n = CREATEACTUALNUMBER\norder = [CREATEORDERCOUNT]\ngroups = CREATENUMBEROFGROUPS\n");
            host.Click("Schedule Production", host.Package("Factory"));
            Assert.Equal("n = 4\norder = [[0, 1], [2], [3]]\ngroups = [2, 2, 1, 3]\n", File.ReadAllText(Host.Desktop("initialize_env.py")));

            // A later run fills the placeholders again, and with no group 2 the list starts clean.
            foreach (var name in new[] { "Milling", "Welding" })
                host.Element(name).TaggedValues.GetByName("Group").Value = "1";
            host.Click("Schedule Production", host.Package("Factory"));
            Assert.Equal("n = 4\norder = [[], [0, 1, 2], [3]]\ngroups = [1, 1, 1, 3]\n", File.ReadAllText(Host.Desktop("initialize_env.py")));
        }

        [Fact]
        public void LayoutOptimizationWritesARowPerTracedMachine()
        {
            var host = new Host();
            host.Click("Layout Optimization", host.Package("Factory"));
            // One row is expected for each traced machine, numbered 1 to 3 in this order.
            Assert.Equal(new[] { "1,123,80,20,30,130 x 90", "2,200,95,25,25,210 x 100", "3,310,150,40,40,320 x 160" },
                File.ReadAllLines(Host.Desktop("test.csv")));
        }

        [Fact]
        public void PackageCommandOnAnElementThrowsToTheHost()
        {
            var host = new Host();
            // A command that needs a package throws when the context is an element, and the
            // exception reaches the caller; the missing CSV shows it failed before writing
            // anything.
            Assert.ThrowsAny<Exception>(() => host.Click("Layout Optimization", host.Element("Press 1")));
            Assert.False(File.Exists(Host.Desktop("test.csv")));
        }

        [Fact]
        public void SearchComponentSetsTheClosestMotorWithinThePower()
        {
            var host = new Host();
            host.Click("Search Component", host.Element("Conveyor Drive"));
            // The motor is looked up by its ID, as the command renames it.
            Element motor = host.Repository.GetElementByID(31);
            Assert.Equal("Motor B-1500", motor.Name);
            Assert.Equal(new[] { "1500", "2.2", "90" }, motor.TaggedValues.Cast<TaggedValue>().Select(t => t.Value));

            // A power below every motor's, or no trace connector, leaves the motor as it is.
            host.Element("Conveyor Drive").TaggedValues.GetByName("Power max (kW)").Value = "0.1";
            host.Click("Search Component", host.Element("Conveyor Drive"));
            host.Element("Conveyor Drive").TaggedValues.GetByName("Power max (kW)").Value = "3";
            host.Element("Conveyor Drive").Connectors.DeleteAt(0, false);
            host.Click("Search Component", host.Element("Conveyor Drive"));
            Assert.Equal("Motor B-1500", motor.Name);
        }

        [Fact]
        public void ActivityGroupingOpensADiagramWithABoxPerAction()
        {
            var host = new Host();
            host.Click("Activity Grouping", host.Element("Packaging"));
            Diagram diagram = host.Repository.GetCurrentDiagram();
            Assert.Equal("Functional Grouping", diagram.Name);
            Assert.Equal(host.Package("Drive Train").PackageID, diagram.PackageID);
            var boxes = diagram.DiagramObjects.Cast<DiagramObject>().ToList();
            // One box is expected for each action, with lefts of 30, 160 and 290, that is a step
            // of 130 from the one before.
            Assert.Equal(new[] { 33, 34, 35 }, boxes.Select(o => o.ElementID));
            Assert.Equal(new[] { 30, 160, 290 }, boxes.Select(o => o.left));
        }

        [Fact]
        public void MachineCodeTakesEachTagFromTheBlocksOfEveryModel()
        {
            var host = new Host();
            var blocks = CoreElementLogic.ExtractElementsByType<IDualElement>(host.Repository, "Class", "block", null, true);
            // GetUninitializedObject makes the export without running its constructor, so
            // findTaggedValue is tested without the form being built.
            var export = (ExportMachineCode)FormatterServices.GetUninitializedObject(typeof(ExportMachineCode));
            // Each value comes back followed by ", ", and a tag that no block has gives only ", ".
            Assert.Equal(new[] { "PX, ", "1.6, ", ", " }, new[] { "Präfix", "Teiledicke", "Stromdichte vorwärts" }.Select(t => export.findTaggedValue(ref blocks, t)));
            host.Element("Plating Block").TaggedValues.GetByName("Anlage").Value = "Line 2, Bay 3";
            // A value that holds a comma comes back in double quotes, so the comma does not split
            // the field.
            Assert.Equal("\"Line 2, Bay 3\", ", export.findTaggedValue(ref blocks, "Anlage"));
            Assert.Empty(CoreElementLogic.ExtractElementsByType<IDualElement>(host.Repository, "Class", "block", host.Package("Model"), false));
        }
    }
}
