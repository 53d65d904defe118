/*
 * Starts the add-in on a fresh copy of Sample.xml in a new temporary working folder, which also
 * stands as the desktop, so tests do not see one another's files. Parallel tests are off because
 * each Host rewrites the shared config file and the process-wide directory and environment.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RAMIToolbox.Tests
{
    // Joins the add-in and a copy of the sample model as the host stand-in does.
    internal class Host
    {
        public readonly RAMIAddIn AddIn;
        public readonly Repository Repository;

        public Host(string stability = "Alpha")
        {
            string config = typeof(RAMIAddIn).Assembly.Location + ".config";
            // The Stability value stays written in the config file for every later Host until one
            // asks for another; the pattern matches only a value made of word characters.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "key=\"Stability\" value=\"\\w+\"", $"key=\"Stability\" value=\"{stability}\""));
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Environment.CurrentDirectory);
            File.Copy(Path.Combine(Path.GetDirectoryName(config), "Sample.xml"), "model.xml");
            Repository = new Repository(Path.GetFullPath("model.xml"));
            AddIn = new RAMIAddIn();
            AddIn.EA_Connect(Repository);
            AddIn.EA_FileOpen(Repository);
        }

        public void Click(string item, object context = null)
        {
            // Context is set even to null, so a click with no context does not inherit the
            // selection of an earlier click.
            Repository.Context = context;
            AddIn.EA_MenuClick(Repository, "MainMenu", "-RAMI Toolbox", item);
        }

        public Package Package(string name) => Repository.AllPackages().First(p => p.Name == name);

        public Element Element(string name) => Repository.AllPackages().SelectMany(p => p.Elements.Cast<Element>()).First(e => e.Name == name);

        // Mono takes the Desktop folder from XDG_DESKTOP_DIR, here the working folder.
        public static string Desktop(string file) => Path.GetFullPath(file);
    }
}
