// Stand-in for the Perforce .NET API and server (see the README): files are opened by adding a
// line to the changelist's file .changes/N below P4ROOT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Perforce.P4
{
    public class Client
    {
        public string Name { get; set; }

        internal Connection Connection { get; set; }

        public void DeleteFiles(Options options, params FileSpec[] files)
        {
            Open(options, files.Select(file => "delete " + file.DepotPath.Path));
        }

        public void IntegrateFiles(FileSpec fromFile, Options options, params FileSpec[] toFiles)
        {
            Open(options, toFiles.Select(file => "integrate " + file.DepotPath.Path + " from " + fromFile));
        }

        /// <summary>
        /// Integrates the "-s" file into its target through the view of the "-b" branch.
        /// </summary>
        public void IntegrateFiles(Options options, params FileSpec[] toFiles)
        {
            string source = options["-s"];
            string path = source.Split('#')[0];
            foreach (MapEntry entry in Connection.ReadView(options["-b"]))
            {
                string left = entry.Left.Path.Replace("...", "");
                if (path.StartsWith(left, StringComparison.Ordinal))
                {
                    Open(options, new[] { "integrate " + entry.Right.Path.Replace("...", "") + path.Substring(left.Length) + " from " + source });
                    return;
                }
            }
            throw new P4Exception("No target file(s) in branch view: " + path);
        }

        /// <summary>
        /// Only "-at" (accept theirs: the target takes the source's content) is served; without an
        /// accept mode no one answers the prompt, and the files stay unresolved.
        /// </summary>
        public void ResolveFiles(Options options, params FileSpec[] files)
        {
            if (options.ContainsKey("-at")) Open(options, files.Select(file => "resolve -at " + file.DepotPath.Path));
        }

        /// <summary>
        /// Adds the lines to the changelist that "-c" names.
        /// </summary>
        private void Open(Options options, IEnumerable<string> lines)
        {
            string changelist = options["-c"];
            string file = Connection.RootPath(".changes", changelist);
            if (!File.Exists(file)) throw new P4Exception("Change " + changelist + " unknown.");
            File.AppendAllLines(file, lines);
        }
    }
}
