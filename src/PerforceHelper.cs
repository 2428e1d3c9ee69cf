/*
 * Wraps the Perforce .NET API connection used by the whole tool. One of the two SetupPerforce
 * overloads must succeed before the other methods are used, since they all go through the
 * connection and repository it builds. GetDiffs compares a source and target, or a branch spec, at
 * a label against head and sorts the results into a FileResults. The worker then creates a
 * changelist and passes its id to MarkForDelete, ForceIntegrate and IntegrateNewFile, which open
 * files in it. curState and setup are shared with the window and worker to track login and block
 * overlapping searches.
 */
using Perforce.P4;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace PerforceDiffDeleterUI
{
    public class PerforceHelper
    {
        /// <summary>
        /// Shared search state: runDepotSearch starts work only when this is idle, and the worker
        /// sets it back to idle when done.
        /// </summary>
        public searchState curState = searchState.idle;

        /// <summary>
        /// Every connection made by either SetupPerforce overload goes to this one server.
        /// </summary>
        private string hostServer = "perforce.example:1666";
        private string password { get; set; }
        private Server serverInstance { get; set; }
        private Repository repInstance { get; set; }
        private Connection conInstance { get; set; }
        /// <summary>
        /// True once a login has succeeded; the window and worker read it to decide whether a
        /// password is needed.
        /// </summary>
        public bool setup { get; set; }

        /// <summary>
        /// Connects as the current OS user and runs login -s, which only reports whether a valid
        /// ticket already exists; success means no password prompt is needed. A P4Exception is
        /// shown and treated as not logged in.
        /// </summary>
        public bool SetupPerforce()
        {
            try
            {
                string defaultWorkspace = "";

                serverInstance = new Server(new ServerAddress(hostServer));
                repInstance = new Repository(serverInstance);

                conInstance = repInstance.Connection;
                conInstance.UserName = Environment.UserName;
                conInstance.Client = new Client();
                conInstance.Client.Name = defaultWorkspace;

                Options options = new Options();
                conInstance.Connect(options);

                P4Command _cmd = new P4Command(conInstance, "login", true, new String[] { "-s" });
                P4CommandResult response = _cmd.Run();

                if (response.Success == true)
                    return true;
                else
                    return false;
            }
            catch (P4Exception ex)
            {
                MessageBox.Show(ex.Message, "AN ERROR HAS OCCURED", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the connection and logs in with the given password, returning false only on a
        /// P4Exception after showing it.
        /// </summary>
        public bool SetupPerforce(string pass)
        {
            string defaultWorkspace = "";
            try
            {
                password = pass;

                // A connection left by the startup check or an earlier failed login is closed first.
                if (conInstance != null)
                    conInstance.Disconnect();

                serverInstance = new Server(new ServerAddress(hostServer));
                repInstance = new Repository(serverInstance);

                conInstance = repInstance.Connection;
                conInstance.UserName = Environment.UserName;
                conInstance.Client = new Client();
                conInstance.Client.Name = defaultWorkspace;

                Options options = new Options();
                options.Add("-p", password);
                conInstance.Connect(options);

                conInstance.Login(password);
            }
            catch (P4Exception ex)
            {
                MessageBox.Show(ex.Message, "AN ERROR HAS OCCURED", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares depot files at the label against head and classifies each difference. In path
        /// mode the two sides are file specs built here; in branch spec mode depot holds the branch
        /// name, passed through the options, and the two sides are only revision specifiers.
        /// </summary>
        public FileResults GetDiffs(string depot, string dest, string label, bool isBranchSpec)
        {
            Console.WriteLine("Retrieving Diffs.... This may take a few minutes for large depots.");
            GetDepotFileDiffsCmdOptions _options = null;
            FileResults results = new FileResults();

            if (isBranchSpec)
            {
                _options = new GetDepotFileDiffsCmdOptions(GetDepotFileDiffsCmdFlags.Supress, 0, 0, depot, null, null);
            }
            else
            {
                _options = new GetDepotFileDiffsCmdOptions(GetDepotFileDiffsCmdFlags.Supress, 0, 0, null, null, null);
            }

            // The diff can take minutes on large depots, so the command timeout is lifted.
            conInstance.CommandTimeout = TimeSpan.MaxValue;

            // A label becomes an @ revision specifier unless it is #head, e.g. label REL1 with
            // depot //depot/main/... gives //depot/main/...@REL1, compared against
            // //depot/rel/...#head.
            string fromLabel = label != "#head" ? "@" + label : label;

            if (!isBranchSpec)
            {
                fromLabel = depot + fromLabel;
            }

            string toLabel = "#head";

            if (!isBranchSpec)
            {
                toLabel = dest + toLabel;
            }

            List<FileToAction> filesToDelete = new List<FileToAction>();
            List<FileToAction> filesToIntegrate = new List<FileToAction>();
            List<FileToAction> filesToAdd = new List<FileToAction>();

            try
            {
                IList<DepotFileDiff> diffs = repInstance.GetDepotFileDiffs(fromLabel, toLabel, _options);

                if (diffs != null)
                {
                    if (diffs.Count > 0)
                    {
                        string depotPath;

                        foreach (DepotFileDiff diff in diffs)
                        {
                            // RightOnly files exist only in the target, so they are deleted;
                            // Content differences are force integrated; LeftOnly files exist only
                            // in the source and are added. Other diff types are skipped.
                            if (diff.Type == DiffType.RightOnly)
                            {
                                // Strips the revision number, e.g. //depot/rel/a.c#4 becomes
                                // //depot/rel/a.c.
                                depotPath = System.Text.RegularExpressions.Regex.Replace(diff.RightFile.ToString(), @"#[0-9]+", "");
                                filesToDelete.Add(new FileToAction() { fileAction = FileAction.ToDelete, filename = depotPath });
                            }
                            else if (diff.Type == DiffType.Content)
                            {
                                depotPath = System.Text.RegularExpressions.Regex.Replace(diff.LeftFile.ToString(), @"#[0-9]+", "");
                                filesToIntegrate.Add(new FileToAction() { fileAction = FileAction.ToForceIntegrate, filename = depotPath, version = diff.LeftFile.Version, toFileSpec = diff.RightFile, fromFileSpec = diff.LeftFile });
                            }
                            else if (diff.Type == DiffType.LeftOnly)
                            {
                                depotPath = System.Text.RegularExpressions.Regex.Replace(diff.LeftFile.ToString(), @"#[0-9]+", "");
                                filesToAdd.Add(new FileToAction() { fileAction = FileAction.ToAdd, filename = depotPath, version = diff.LeftFile.Version, toFileSpec = diff.RightFile, fromFileSpec = diff.LeftFile });
                            }
                        }
                    }
                }
            }
            catch (P4Exception ex)
            {
                // A P4Exception is shown rather than rethrown, and the lists gathered so far are
                // still returned, so the caller carries on without an error.
                MessageBox.Show(ex.Message, "AN ERROR HAS OCCURED", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            results.toAdd = filesToAdd;
            results.toDelete = filesToDelete;
            results.toIntegrate = filesToIntegrate;
            return results;
        }

        /// <summary>
        /// Opens every path for delete in the given changelist with the ServerOnly flag. %40, the
        /// URL escape for @, is turned back into @ before each path is used.
        /// </summary>
        public void MarkForDelete(List<string> fileName, int changelist)
        {
            DeleteFilesCmdOptions opts = new DeleteFilesCmdOptions(DeleteFilesCmdFlags.ServerOnly, changelist);

            List<FileSpec> fileSpecs = new List<FileSpec>();
            FileSpec _fileSpec;

            foreach (string file in fileName)
            {
                _fileSpec = new FileSpec();
                _fileSpec.DepotPath = new DepotPath(file.Replace("%40", "@"));
                fileSpecs.Add(_fileSpec);
            }

            conInstance.Client.DeleteFiles(opts, fileSpecs.ToArray());
        }


        /// <summary>
        /// Integrates each changed file from its source revision onto its target revision with the
        /// Force flag, one command per file in the given changelist, collecting the targets for a
        /// single resolve afterwards.
        /// </summary>
        public void ForceIntegrate(List<FileToAction> sourceFilesToAction, int changelist)
        {
            List<FileSpec> fileSpecs = new List<FileSpec>();
            FileSpec fromSpec, toSpec;
            IntegrateFilesCmdOptions options;

            foreach (FileToAction file in sourceFilesToAction)
            {
                fromSpec = new FileSpec();
                fromSpec.DepotPath = new DepotPath(file.fromFileSpec.DepotPath.Path.Replace("%40", "@"));
                fromSpec.Version = file.fromFileSpec.Version;

                toSpec = new FileSpec();
                toSpec.DepotPath = new DepotPath(file.toFileSpec.DepotPath.Path.Replace("%40", "@"));
                toSpec.Version = file.toFileSpec.Version;
                fileSpecs.Add(toSpec);

                options = new IntegrateFilesCmdOptions(IntegrateFilesCmdFlags.Force, changelist, 1, null, null, null);

                conInstance.Client.IntegrateFiles(fromSpec, options, toSpec);
            }

            // Resolve must follow the integrates, since it only acts on files already opened in
            // the changelist. Accepting theirs makes each target match its source.
            ResolveCmdOptions rOpts = new ResolveCmdOptions(ResolveFilesCmdFlags.AutomaticTheirsMode | ResolveFilesCmdFlags.ForceTextualMerge, changelist);
            conInstance.Client.ResolveFiles(rOpts, fileSpecs.ToArray());
        }

        /// <summary>
        /// Branches source-only files into the target, opening each in the changelist. In branch
        /// spec mode the target path comes from the spec's view map; in path mode it comes from
        /// swapping the source prefix for the target prefix.
        /// </summary>
        public void IntegrateNewFile(List<FileToAction> sourceFilesToAction, int changelist, string source, string destination, bool isBranchSpec)
        {
            if (isBranchSpec)
            {
                BranchSpec spec = repInstance.GetBranchSpec(source);
                ViewMap sourceMap = spec.ViewMap;

                foreach (FileToAction sourceFile in sourceFilesToAction)
                {
                    FileSpec fromSpec = new FileSpec();
                    fromSpec.DepotPath = new DepotPath(sourceFile.fromFileSpec.DepotPath.Path.Replace("%40", "@"));
                    fromSpec.Version = sourceFile.fromFileSpec.Version;

                    FileSpec toFile = new FileSpec();

                    foreach (MapEntry entry in sourceMap)
                    {
                        // Trims the trailing ... so the mapping side is a plain prefix, e.g.
                        // //depot/main/... gives //depot/main/. The first mapping whose left side
                        // starts the file path wins.
                        string left = entry.Left.Path.EndsWith("..") ? entry.Left.Path.Substring(0, entry.Left.Path.Length - 3) : entry.Left.Path;

                        if (fromSpec.DepotPath.Path.StartsWith(left))
                        {
                            string right = entry.Right.Path.EndsWith("..") ? entry.Right.Path.Substring(0, entry.Right.Path.Length - 3) : entry.Right.Path;
                            // Replaces every case-insensitive match of the left prefix with the
                            // right one, e.g. //depot/main/x/a.c becomes //depot/rel/x/a.c under
                            // the mapping //depot/main/... to //depot/rel/....
                            toFile.DepotPath = new DepotPath(System.Text.RegularExpressions.Regex.Replace(fromSpec.DepotPath.Path, System.Text.RegularExpressions.Regex.Escape(left), right, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
                            break;
                        }
                    }

                    IntegrateFilesCmdOptions options;

                    // When no mapping matched, the target path stays unset, so the file is
                    // integrated through the branch spec itself, naming the source file and
                    // revision with -s.
                    if (toFile.DepotPath != null)
                    {
                        options = new IntegrateFilesCmdOptions(IntegrateFilesCmdFlags.Force, changelist, -1, null, null, null);
                        options.Add("-v", "");
                        conInstance.Client.IntegrateFiles(fromSpec, options, toFile);
                    }
                    else
                    {
                        options = new IntegrateFilesCmdOptions(IntegrateFilesCmdFlags.Force, changelist, -1, source, null, null);
                        options.Add("-v", "");
                        options.Add("-s", fromSpec.DepotPath.Path + sourceFile.fromFileSpec.Version);

                        conInstance.Client.IntegrateFiles(options);
                    }
                }
            }
            else
            {
                // Both paths arrive from the window ending in /..., which is trimmed to a prefix,
                // e.g. //depot/main/... becomes //depot/main/.
                string s = source.EndsWith("..") ? source.Substring(0, source.Length - 3) : source;
                string d = destination.EndsWith("..") ? destination.Substring(0, destination.Length - 3) : destination;

                foreach (FileToAction sourceFile in sourceFilesToAction)
                {
                    FileSpec fromSpec = new FileSpec();
                    fromSpec.DepotPath = new DepotPath(sourceFile.fromFileSpec.DepotPath.Path.Replace("%40", "@"));
                    fromSpec.Version = sourceFile.fromFileSpec.Version;

                    FileSpec toFile = new FileSpec();
                    // With target //depot/rel/..., //depot/main/x/a.c becomes //depot/rel/x/a.c;
                    // every case-insensitive match of the source prefix is replaced.
                    toFile.DepotPath = new DepotPath(System.Text.RegularExpressions.Regex.Replace(fromSpec.DepotPath.Path, System.Text.RegularExpressions.Regex.Escape(s), d, System.Text.RegularExpressions.RegexOptions.IgnoreCase));

                    IntegrateFilesCmdOptions options = new IntegrateFilesCmdOptions(IntegrateFilesCmdFlags.Force, changelist, -1, null, null, null);
                    options.Add("-v", "");

                    conInstance.Client.IntegrateFiles(fromSpec, options, toFile);
                }
            }
        }

        /// <summary>
        /// Creates a pending changelist with the description and returns the id the server
        /// assigned, which the worker passes to every file action.
        /// </summary>
        public int CreateNewChangelist(string description)
        {
            Changelist changelist = new Changelist();
            changelist.Description = description;
            changelist = repInstance.CreateChangelist(changelist);
            return changelist.Id;
        }

        /// <summary>
        /// Disconnects the connection built by the last SetupPerforce call; the window calls this
        /// when it closes.
        /// </summary>
        public void ClosePerforce()
        {
            conInstance.Disconnect();
        }
    }
}
