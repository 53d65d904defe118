using System;
using System.Collections.Generic;
using EA;

namespace RAMIToolbox.Functions.Export
{
    /// <summary>
    /// Export the Machine Code for the given Machine State/Machine
    /// </summary>
    class ExportMachineCode
    {
        private List<string> taggedValues;


        public ExportMachineCode(Repository repository)
        {
            // The order of this list is the column order of the exported line.
            taggedValues = new List<string>() { "Präfix", "Vorbehandlung", "Anlage", "Vorreinigungsgeschwindigkeit", "# Durchläufe", "Endverstärkungsgeschwindigkeit", "Stromdichte vorwärts", "Stromdichte rückwärts",  "Pulsparameter", "Stromdichte vorwärts 2", "Stromdichte rückwärts 2", "Pulsparameter 2", "Teiledicke", "Bohrlochreinigung" };
            List<IDualElement> blocks = Toolbox.Core.Logic.CoreElementLogic.ExtractElementsByType<IDualElement>(repository, "Class", "block", (Package)null, true);

            string code = "";
            foreach(string tag in taggedValues)
            {
                // Each tag adds exactly one field ending in ", ", so the line always has 14 fields
                // in list order and a trailing ", ", e.g. "A, , B, ".
                code += findTaggedValue(ref blocks, tag); 
            }

            saveCode(code);

        }
        /// <summary>
        /// Find the TaggedValue for the given Tag
        /// </summary>
        /// <param name="_blocks"></param>
        /// <param name="_tag"></param>
        /// <returns></returns>
        public string findTaggedValue(ref List<IDualElement> _blocks, string _tag)
        {
            foreach(IDualElement block in _blocks)
            {
                foreach(TaggedValue value in block.TaggedValuesEx)
                {
                    // The match is ordinal and case-sensitive. The first block holding the tag
                    // wins, so a duplicate tag on a later block is ignored.
                    // A value holding a comma is quoted, as CSV does, so it stays one field.
                    if(value.Name.Equals(_tag))
                    {
                        return (value.Value.Contains(",") ? "\"" + value.Value.Replace("\"", "\"\"") + "\"" : value.Value) + ", ";
                    }
                }
            }
            
            // An empty field keeps the column positions fixed when no block has the tag.
            return ", ";
        }

        /// <summary>
        /// Save the code to a File
        /// </summary>
        /// <param name="code"></param>
        public void saveCode(string code)
        {
            System.Windows.Forms.SaveFileDialog saveFile1 = new System.Windows.Forms.SaveFileDialog();

            // Default file name
            saveFile1.FileName = "Code.csv";
            // Each filter entry is a description and a pattern separated by '|'.
            saveFile1.Filter = "CSV file (*.csv)|*.csv| All Files (*.*)|*.*";

            // Show save file dialog box
            if (saveFile1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Write the code to the file
                System.IO.StreamWriter writer = new System.IO.StreamWriter(saveFile1.OpenFile());
                writer.WriteLine(code);


                // Clear resources
                writer.Dispose();
                // Writing happens only when the dialog returns OK. Cancelling saves nothing.
                writer.Close();

            }

        }
    }
}
