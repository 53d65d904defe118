/*
 * Tests the step-through window that Show Step Through opens: how many steps it lists, switching
 * between its two configs, which steps each stability level shows or enables, and what allocate
 * and transform do to the model. Show catches the control through the repository's ShowWindow hook
 * and puts it on a visible form, so the later tests can click its buttons and read their Visible
 * state.
 */
using System.Linq;
using System.Windows.Forms;
using EA;
using Toolbox.Core.BaseGUI;
using Toolbox.Core.Model;
using Xunit;

namespace RAMIToolbox.Tests
{
    public class StepThroughTests
    {
        private static StepThroughControl Show(Host host)
        {
            StepThroughControl shown = null;
            host.Repository.ShowWindow = (title, control) =>
            {
                Assert.Equal("RAMI Step Through", title);
                shown = (StepThroughControl)control;
                // A control reports Visible as true only while its parent form is shown, so the
                // test form is shown before the steps are checked.
                new Form { Controls = { shown } }.Show();
            };
            host.Click("Show Step Through");
            return shown;
        }

        /// <summary>
        /// The step buttons are taken to be every child of the control's first child, in order; any
        /// child that is not a Button would make the cast throw.
        /// </summary>
        private static Button[] Steps(StepThroughControl control) => control.Controls[0].Controls.Cast<Button>().ToArray();

        [Fact]
        public void ChangeStepThroughTogglesBetweenTheConfigs()
        {
            var host = new Host();
            var control = Show(host);
            Assert.Equal(11, Steps(control).Length);
            host.Click("Change Step Through");
            // After the switch, the second step reads as in the other config; a second click
            // brings back the eleven steps.
            Assert.Equal("2. Requirements: add a model", Steps(control)[1].Text);
            host.Click("Change Step Through");
            Assert.Equal(11, Steps(control).Length);
        }

        [Fact]
        public void StepsFollowTheirCommandsChecks()
        {
            var host = new Host("Release");
            var steps = Steps(Show(host));
            Assert.False(steps[0].Visible);
            Assert.True(steps[2].Visible);
            Assert.False(steps[2].Enabled);
            // Step 2 turns on once a diagram is open, but only after RefreshSteps checks again;
            // the parent of the button's parent is the control itself.
            host.Repository.OpenDiagram(70);
            ((StepThroughControl)steps[0].Parent.Parent).RefreshSteps();
            Assert.True(steps[2].Enabled);
        }

        [Fact]
        public void AllocateStepCopiesLevelItemsToTheNextLayer()
        {
            var host = new Host();
            var steps = Steps(Show(host));
            host.Repository.OpenDiagram(70);
            steps.First(b => b.Text == "10. Allocate items").PerformClick();
            // Allocating from diagram 70 puts a single copy into R2 Function Layer, linked to
            // element 60 by a connector with the allocate stereotype.
            Element copy = host.Package("R2 Function Layer").Elements.Cast<Element>().Single();
            Assert.Equal("R2 Order Handling", copy.Name);
            Connector link = copy.Connectors.Cast<Connector>().Single();
            Assert.Equal("allocate", link.Stereotype);
            Assert.Equal(60, link.SupplierID);
        }

        [Fact]
        public void TransformSkipsTheLastLevelAndNeedsAnOpenDiagram()
        {
            var host = new Host();
            int Count() => host.Repository.AllPackages().Sum(p => p.Elements.Count);
            int before = Count();
            // The pattern takes the digit after a leading R, as in R1; neither the call without an
            // open diagram nor the one on diagram 71 adds an element.
            host.AddIn.Core.TransformItems(new TransformBaseParams("refine"), CrawlStrategy.AllSubSequentDiagramsAndPackageElements, @"^R(\d)");
            host.Repository.OpenDiagram(71);
            host.AddIn.Core.TransformItems(new TransformBaseParams("refine"), CrawlStrategy.AllSubSequentDiagramsAndPackageElements, @"^R(\d)");
            Assert.Equal(before, Count());
        }
    }
}
