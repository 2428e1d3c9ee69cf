// Stand-in for the Perforce .NET API and server (see the README): the files, revisions, diffs, branch views
// and changelists that it hands back.
using System.Collections.Generic;

namespace Perforce.P4
{
    public class DepotPath
    {
        public DepotPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    /// <summary>
    /// A revision; prints as "#rev".
    /// </summary>
    public class VersionSpec
    {
        internal VersionSpec(int revision)
        {
            Revision = revision;
        }

        internal int Revision { get; private set; }

        public override string ToString()
        {
            return "#" + Revision;
        }
    }

    /// <summary>
    /// Prints as "//path#rev".
    /// </summary>
    public class FileSpec
    {
        public DepotPath DepotPath { get; set; }
        public VersionSpec Version { get; set; }

        public override string ToString()
        {
            return DepotPath.Path + Version;
        }
    }

    public enum DiffType { LeftOnly, RightOnly, Content, Identical }

    public class DepotFileDiff
    {
        public DiffType Type { get; set; }
        public FileSpec LeftFile { get; set; }
        public FileSpec RightFile { get; set; }
    }

    public class MapEntry
    {
        public DepotPath Left { get; set; }
        public DepotPath Right { get; set; }
    }

    public class ViewMap : List<MapEntry>
    {
    }

    public class BranchSpec
    {
        public ViewMap ViewMap { get; set; }
    }

    public class Changelist
    {
        public string Description { get; set; }
        public int Id { get; set; }
    }
}
