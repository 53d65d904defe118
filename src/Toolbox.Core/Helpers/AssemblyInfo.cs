using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Toolbox.Core.Helpers
{
    public class AssemblyInfo
    {
        private readonly Assembly _assembly;

        public AssemblyInfo(Assembly assembly)
        {
            _assembly = assembly;
        }

        public string AssemblyDirectory => Path.GetDirectoryName(_assembly.Location);

        public string AssemblyVersion => _assembly.GetName().Version.ToString();

        // The name of the calling method.
        public string GetCurrentMethod([CallerMemberName] string caller = "") => caller;
    }
}
