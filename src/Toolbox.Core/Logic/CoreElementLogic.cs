using System.Collections.Generic;
using System.Linq;
using EA;

namespace Toolbox.Core.Logic
{
    public static class CoreElementLogic
    {
        // The shared pattern for level IDs: its first group is the level number.
        public static string LevelIdRegEx { get; set; } = @"^R(\d)";

        /// <summary>
        /// The elements of the given type and stereotype in the package (in every model when it is
        /// null), and in its sub-packages when recursive.
        /// </summary>
        public static List<T> ExtractElementsByType<T>(Repository repository, string type, string stereotype, Package package, bool recursive)
        {
            var result = new List<T>();
            foreach (Package p in package == null ? repository.Models.Cast<Package>() : new[] { package })
                Extract(p, type, stereotype, recursive, result);
            return result;
        }

        private static void Extract<T>(Package package, string type, string stereotype, bool recursive, List<T> result)
        {
            foreach (Element e in package.Elements)
                if (e.Type == type && e.Stereotype == stereotype)
                    result.Add((T)(object)e);
            if (recursive)
                foreach (Package p in package.Packages)
                    Extract(p, type, stereotype, true, result);
        }
    }
}
