// Stand-in for the Perforce .NET API and server (see the README): a command's options, each flag to its value.
using System.Collections.Generic;

namespace Perforce.P4
{
    public class Options : Dictionary<string, string>
    {
        internal void AddChangelist(int changelist)
        {
            Add("-c", changelist.ToString());
        }

        internal void AddBranch(string branch)
        {
            if (branch != null) Add("-b", branch);
        }
    }

    public enum GetDepotFileDiffsCmdFlags { Supress = 1 }
    public enum DeleteFilesCmdFlags { ServerOnly = 1 }
    public enum IntegrateFilesCmdFlags { Force = 1 }
    public enum ResolveFilesCmdFlags { ForceTextualMerge = 1, AutomaticTheirsMode = 2 }

    /// <summary>
    /// Supress leaves identical files out; the ints and the last two strings aren't used here.
    /// </summary>
    public class GetDepotFileDiffsCmdOptions : Options
    {
        public GetDepotFileDiffsCmdOptions(GetDepotFileDiffsCmdFlags flags, int unused1, int unused2, string branch, string unused3, string unused4)
        {
            if (flags.HasFlag(GetDepotFileDiffsCmdFlags.Supress)) Add("-q", "");
            AddBranch(branch);
        }
    }

    public class DeleteFilesCmdOptions : Options
    {
        public DeleteFilesCmdOptions(DeleteFilesCmdFlags flags, int changelist)
        {
            if (flags.HasFlag(DeleteFilesCmdFlags.ServerOnly)) Add("-k", "");
            AddChangelist(changelist);
        }
    }

    /// <summary>
    /// The second int and the last two strings aren't used here.
    /// </summary>
    public class IntegrateFilesCmdOptions : Options
    {
        public IntegrateFilesCmdOptions(IntegrateFilesCmdFlags flags, int changelist, int unused1, string branch, string unused2, string unused3)
        {
            if (flags.HasFlag(IntegrateFilesCmdFlags.Force)) Add("-f", "");
            AddChangelist(changelist);
            AddBranch(branch);
        }
    }

    public class ResolveCmdOptions : Options
    {
        public ResolveCmdOptions(ResolveFilesCmdFlags flags, int changelist)
        {
            if (flags.HasFlag(ResolveFilesCmdFlags.ForceTextualMerge)) Add("-t", "");
            if (flags.HasFlag(ResolveFilesCmdFlags.AutomaticTheirsMode)) Add("-at", "");
            AddChangelist(changelist);
        }
    }
}
