// Stand-in for the Perforce .NET API and server (see the README): diffs, branch specs and new
// changelists, read from and written to the depot's files below P4ROOT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Perforce.P4
{
    public class Repository
    {
        public Repository(Server server)
        {
            Connection = new Connection();
        }

        public Connection Connection { get; private set; }

        /// <summary>
        /// Each side is "//path/..." followed by "@label" or "#head"; with a branch ("-b") each side
        /// is only "@label" or "#head", put after the left and the right of each view line. Files
        /// pair by their path below the side's folder.
        /// </summary>
        public IList<DepotFileDiff> GetDepotFileDiffs(string left, string right, Options options)
        {
            List<string[]> sides = new List<string[]>();
            string branch;
            if (options.TryGetValue("-b", out branch))
            {
                foreach (MapEntry entry in Connection.ReadView(branch))
                    sides.Add(new[] { entry.Left.Path + left, entry.Right.Path + right });
            }
            else
            {
                sides.Add(new[] { left, right });
            }

            List<DepotFileDiff> diffs = new List<DepotFileDiff>();
            foreach (string[] side in sides)
            {
                string leftFolder, rightFolder;
                Dictionary<string, int> leftFiles = Revisions(side[0], out leftFolder);
                Dictionary<string, int> rightFiles = Revisions(side[1], out rightFolder);

                foreach (string name in leftFiles.Keys.Union(rightFiles.Keys).OrderBy(n => n, StringComparer.Ordinal))
                {
                    FileSpec leftFile = Spec(leftFolder, name, leftFiles);
                    FileSpec rightFile = Spec(rightFolder, name, rightFiles);
                    DiffType type = leftFile == null ? DiffType.RightOnly
                        : rightFile == null ? DiffType.LeftOnly
                        : File.ReadAllBytes(Local(leftFile)).SequenceEqual(File.ReadAllBytes(Local(rightFile))) ? DiffType.Identical
                        : DiffType.Content;

                    if (type != DiffType.Identical || !options.ContainsKey("-q"))
                        diffs.Add(new DepotFileDiff { Type = type, LeftFile = leftFile, RightFile = rightFile });
                }
            }
            return diffs;
        }

        public BranchSpec GetBranchSpec(string name)
        {
            // Only the view is filled in here, while a Perforce branch spec also carries its name,
            // owner and description, which this stub's BranchSpec does not have.
            return new BranchSpec { ViewMap = Connection.ReadView(name) };
        }

        /// <summary>
        /// Takes the next number and writes .changes/N with the description as its first line.
        /// </summary>
        public Changelist CreateChangelist(Changelist changelist)
        {
            string changes = Connection.RootPath(".changes");
            Directory.CreateDirectory(changes);
            int number;
            changelist.Id = 1 + Directory.GetFiles(changes)
                .Select(file => int.TryParse(Path.GetFileName(file), out number) ? number : 0)
                .DefaultIfEmpty(0).Max();
            File.WriteAllText(Path.Combine(changes, changelist.Id.ToString()), changelist.Description + Environment.NewLine);
            return changelist;
        }

        /// <summary>
        /// The revisions of "//path/...@label" or "//path/...#head", keyed by their path below
        /// "//path/".
        /// </summary>
        private Dictionary<string, int> Revisions(string spec, out string folder)
        {
            int dots = spec.IndexOf("...", StringComparison.Ordinal);
            if (dots < 0) throw new P4Exception("Not a //path/... file spec: " + spec);
            folder = spec.Substring(0, dots);
            string version = spec.Substring(dots + 3);

            Dictionary<string, int> revisions = new Dictionary<string, int>();
            if (version == "#head")
            {
                string local = Connection.LocalPath(folder);
                if (Directory.Exists(local))
                {
                    foreach (string file in Directory.EnumerateFiles(local, "*#*", SearchOption.AllDirectories))
                        AddRevision(revisions, file.Substring(local.Length + 1).Replace(Path.DirectorySeparatorChar, '/'));
                }
            }
            else if (version.StartsWith("@"))
            {
                string label = Connection.RootPath(".labels", version.Substring(1));
                if (!File.Exists(label)) throw new P4Exception("Label " + version.Substring(1) + " doesn't exist.");
                foreach (string line in File.ReadAllLines(label))
                {
                    if (line.StartsWith(folder, StringComparison.Ordinal))
                        AddRevision(revisions, line.Trim().Substring(folder.Length));
                }
            }
            else
            {
                // Only #head and @label are read here, while Perforce also accepts other revision
                // specifiers, such as #3 or @1234 for a changelist, which this stub rejects.
                throw new P4Exception("Not @label or #head: " + spec);
            }
            return revisions;
        }

        /// <summary>
        /// Keeps the highest revision of "name#rev".
        /// </summary>
        private static void AddRevision(Dictionary<string, int> revisions, string nameAndRevision)
        {
            int hash = nameAndRevision.LastIndexOf('#');
            int revision, seen;
            if (hash < 0 || !int.TryParse(nameAndRevision.Substring(hash + 1), out revision)) return;
            string name = nameAndRevision.Substring(0, hash);
            if (!revisions.TryGetValue(name, out seen) || revision > seen) revisions[name] = revision;
        }

        private static FileSpec Spec(string folder, string name, Dictionary<string, int> revisions)
        {
            int revision;
            if (!revisions.TryGetValue(name, out revision)) return null;
            return new FileSpec { DepotPath = new DepotPath(folder + name), Version = new VersionSpec(revision) };
        }

        private string Local(FileSpec file)
        {
            return Connection.LocalPath(file.DepotPath.Path) + file.Version;
        }
    }
}
