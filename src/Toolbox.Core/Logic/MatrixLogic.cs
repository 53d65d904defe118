/*
 * Manages matrix grids in diagrams. CreateMatrixInDiagram adds 28 Boundary elements, four phases
 * by seven levels, to the diagram's package and places each as a 150 by 100 cell. The MatrixType
 * tagged value on each cell is what marks it. CheckForExistingMatrix reads that tag back, and
 * RemoveExistingMatrixFromDiagram uses it to delete the cells from the diagram and the package.
 */
using System.Collections.Generic;
using EA;

namespace Toolbox.Core.Logic
{
    /// <summary>
    /// Draws a RAMI layer's plane into a diagram: a grid of Boundary elements, a column per hierarchy
    /// level and a row per life-cycle phase. Each cell carries the matrix type as a tagged value.
    /// </summary>
    public static class MatrixLogic
    {
        private const string MatrixTag = "MatrixType";
        private static readonly string[] HierarchyLevels = { "Product", "Field Device", "Control Device", "Station", "Work Centers", "Enterprise", "Connected World" };
        private static readonly string[] LifeCyclePhases = { "Type development", "Type maintenance/usage", "Instance production", "Instance maintenance/usage" };

        public static void CreateMatrixInDiagram(Repository repository, Diagram diagram, string matrixType)
        {
            Package package = repository.GetPackageByID(diagram.PackageID);
            for (int row = 0; row < LifeCyclePhases.Length; row++)
            {
                for (int col = 0; col < HierarchyLevels.Length; col++)
                {
                    // Cell names pair a phase with a level, for example "Type development /
                    // Product".
                    Element cell = package.Elements.AddNew(LifeCyclePhases[row] + " / " + HierarchyLevels[col], "Boundary");
                    cell.Update();
                    TaggedValue tag = cell.TaggedValues.AddNew(MatrixTag, matrixType);
                    tag.Update();
                    // Row 1, column 2 gives l=330 and t=130, so the cell spans 330 to 480 across
                    // and 130 to 230 down.
                    int l = 30 + col * 150, t = 30 + row * 100;
                    DiagramObject o = diagram.DiagramObjects.AddNew($"l={l};r={l + 150};t={t};b={t + 100};", "");
                    o.ElementID = cell.ElementID;
                    o.Update();
                }
            }
            diagram.Update();
        }

        // The matrix type drawn into the diagram, or "" when it has none.
        public static string CheckForExistingMatrix(Repository repository, string diagramGUID)
        {
            // The first object with a MatrixType tag decides the result, even if the diagram holds
            // cells of several types.
            foreach (DiagramObject o in repository.GetDiagramByGuid(diagramGUID).DiagramObjects)
            {
                string matrixType = MatrixTypeOf(repository, o.ElementID);
                if (matrixType != null)
                    return matrixType;
            }
            return "";
        }

        // The matrix type of a matrix cell, null for any other element.
        private static string MatrixTypeOf(Repository repository, int elementID)
        {
            TaggedValue tag = repository.GetElementByID(elementID).TaggedValues.GetByName(MatrixTag);
            return tag?.Value;
        }

        public static void RemoveExistingMatrixFromDiagram(Repository repository, int diagramID, string diagramGUID)
        {
            string matrixType = CheckForExistingMatrix(repository, diagramGUID);
            Diagram diagram = repository.GetDiagramByID(diagramID);
            var cells = new HashSet<int>();
            // Walks backwards so DeleteAt never shifts an index the loop has still to visit.
            for (short i = (short)(diagram.DiagramObjects.Count - 1); i >= 0; i--)
            {
                DiagramObject o = diagram.DiagramObjects.GetAt(i);
                if (MatrixTypeOf(repository, o.ElementID) == matrixType)
                {
                    // Element IDs are collected first, since the elements themselves are deleted
                    // from the package only after the diagram objects are gone.
                    cells.Add(o.ElementID);
                    diagram.DiagramObjects.DeleteAt(i, false);
                }
            }
            diagram.Update();
            Package package = repository.GetPackageByID(diagram.PackageID);
            // Only elements of the diagram's own package are removed, again walking backwards.
            for (short i = (short)(package.Elements.Count - 1); i >= 0; i--)
            {
                Element e = package.Elements.GetAt(i);
                if (cells.Contains(e.ElementID))
                    package.Elements.DeleteAt(i, false);
            }
            package.Elements.Refresh();
        }
    }
}
