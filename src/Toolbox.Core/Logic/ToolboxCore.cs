/*
 * Core services behind IToolboxCore. The add-in sets StepThrough after construction, and it must
 * be assigned before UpdateStepThroughDockable runs, which only forwards the config path to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EA;
using Toolbox.Core.BaseGUI;
using Toolbox.Core.Interfaces;
using Toolbox.Core.Model;

namespace Toolbox.Core.Logic
{
    public class ToolboxCore : IToolboxCore
    {
        private readonly IToolboxInfo _toolbox;

        public StepThroughControl StepThrough { get; set; }

        public ToolboxCore(IToolboxInfo toolbox)
        {
            _toolbox = toolbox;
        }

        public void UpdateStepThroughDockable(string configPath) => StepThrough.LoadSteps(configPath);

        /// <summary>
        /// Copies each item with a level ID into the package of the next level, with the next level ID
        /// in its name, and links the copy to the item by a connector of the given stereotype. The
        /// items are the current diagram's elements and those of its package and sub-packages.
        /// </summary>
        public void TransformItems(TransformBaseParams transformParams, CrawlStrategy strategy, string levelIdRegEx)
        {
            Repository repository = _toolbox.AddIn.App.Repository;
            Diagram diagram = repository.GetCurrentDiagram();
            if (diagram == null)
            {
                _toolbox.Logger.Info("TransformItems: no diagram open");
                return;
            }
            Package package = repository.GetPackageByID(diagram.PackageID);
            // Diagram elements come first, then everything in the package tree. Duplicates keep
            // the first copy by ElementID, and ToList fixes the set so copies made below are not
            // transformed again.
            var items = diagram.DiagramObjects.Cast<DiagramObject>().Select(o => repository.GetElementByID(o.ElementID))
                .Concat(PackageElements(package)).GroupBy(e => e.ElementID).Select(g => g.First()).ToList();
            // The level packages are the siblings of the diagram's package: the children of its
            // parent, or the root models when it has no parent.
            var layers = (package.ParentID == 0 ? repository.Models : repository.GetPackageByID(package.ParentID).Packages).Cast<Package>();
            foreach (Element item in items)
            {
                Match level = Regex.Match(item.Name, levelIdRegEx);
                if (!level.Success)
                    continue;
                // With ^R(\d), item "R2 Motor" yields "2", so next is "3". The target is the
                // sibling whose name matches with group "3", such as "R3 Information Layer".
                string next = (int.Parse(level.Groups[1].Value) + 1).ToString();
                Package target = layers.FirstOrDefault(p => Regex.Match(p.Name, levelIdRegEx) is Match m && m.Success && m.Groups[1].Value == next);
                if (target == null)
                {
                    _toolbox.Logger.Info($"TransformItems: no level {next} package for {item.Name}, skipped");
                    continue;
                }
                Group id = level.Groups[1];
                // Only the matched digits are replaced, so the copy is "R3 Motor" and the rest of
                // the name stays as it was.
                Element copy = target.Elements.AddNew(item.Name.Substring(0, id.Index) + next + item.Name.Substring(id.Index + id.Length), item.Type);
                copy.Stereotype = item.Stereotype;
                copy.Update();
                // The copy owns the connector and the source item is its supplier, so the link
                // points from the copy to the original.
                Connector link = copy.Connectors.AddNew("", "Abstraction");
                link.Stereotype = transformParams.Stereotype;
                link.SupplierID = item.ElementID;
                link.Update();
            }
        }

        private static IEnumerable<Element> PackageElements(Package package) =>
            package.Elements.Cast<Element>().Concat(package.Packages.Cast<Package>().SelectMany(PackageElements));
    }
}
