/*
 * Runs one search off the UI thread with a BackgroundWorker. runDepotSearch packs the form values
 * into a searchCriteria and starts the work only when the shared PerforceHelper is idle. bg_DoWork
 * logs in if needed, fetches the differences, opens deletes, force integrates and adds in one new
 * changelist and returns the counts. Progress reports carry no data: the UI handler reads curState
 * from the helper to set the button, and bg_WorkerCompleted shows either the error or a summary.
 */
using System.Linq;
using System.Windows;
using System.ComponentModel;

namespace PerforceDiffDeleterUI
{
    public class P4BackgroundWorker
    {
        BackgroundWorker bg = new BackgroundWorker();
        PerforceHelper p4 { get; set; }
        public static bool result = false;

        void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            searchCriteria criteria = (searchCriteria)e.Argument;
            // The state is set before the first report because the progress handler ignores the
            // percentage and reads curState to show the button as searching.
            p4.curState = searchState.searching;
            bg.ReportProgress(0);

            // Logs in with the supplied password only when the startup ticket check failed; a
            // successful login is kept in setup for later searches.
            if (!p4.setup)
            {
                p4.setup = p4.SetupPerforce(criteria.password);
            }

            if (p4.setup)
            {
                FileResults results = p4.GetDiffs(criteria.source, criteria.target, criteria.label, criteria.isBranchSpec);

                int newChangelist = -1;
                string changelistDescription;

                // A changelist is only created when there is something to open in it; otherwise it
                // stays -1 and no action below runs.
                if (results.toAdd.Count > 0 || results.toDelete.Count > 0 || (results.toIntegrate.Count > 0 && criteria.isForceIntegrate))
                {
                    changelistDescription = "";

                    // The description records what was compared, e.g. "//depot/main/... to
                    // //depot/rel/... at REL1", or "Branchspec:name at REL1" in branch spec mode.
                    if (criteria.isBranchSpec)
                    {
                        changelistDescription = string.Format("Branchspec:{0} at {1}", criteria.source, criteria.label);
                    }
                    else
                    {
                        changelistDescription = string.Format("{0} to {1} at {2}", criteria.source, criteria.target, criteria.label);
                    }

                    newChangelist = p4.CreateNewChangelist(changelistDescription);
                }

                // Deletes, force integrates and adds all go into the single changelist created
                // above.
                if (results.toDelete.Count > 0)
                {
                    p4.MarkForDelete((from fName in results.toDelete select fName.filename).ToList(), newChangelist);
                }

                if (results.toIntegrate.Count > 0 && criteria.isForceIntegrate)
                {
                    p4.ForceIntegrate(results.toIntegrate, newChangelist);
                }

                if (results.toAdd.Count > 0)
                {
                    p4.IntegrateNewFile(results.toAdd, newChangelist, criteria.source, criteria.target, criteria.isBranchSpec);
                }

                ResultClass ret = new ResultClass();
                // Changed files count as integrated only when force-integrate was enabled.
                ret.FilesIntegrated = criteria.isForceIntegrate ? results.toIntegrate.Count : 0;
                ret.FilesDeleted = results.toDelete.Count;
                ret.FilesAdded = results.toAdd.Count;

                e.Result = ret;
            }
            else
            {
                // A failed login still sets a ResultClass as the result, so the completion
                // handler's cast has an object to work with.
                e.Result = new ResultClass();
            }

            // Setting idle before the final report lets the UI re-enable the button and lets the
            // next runDepotSearch start.
            p4.curState = searchState.idle;
            bg.ReportProgress(1);
        }

        void bg_WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            p4.curState = searchState.idle;

            // An error that DoWork didn't catch is shown here, since reading Result would rethrow it.
            // DoWork's last progress report didn't run, so the window is set idle here.
            if (e.Error != null)
            {
                ((MainWindow)Application.Current.MainWindow).updateSyncStatus(p4.curState);
                MessageBox.Show(e.Error.Message, "AN ERROR HAS OCCURED", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            ResultClass ret = (ResultClass)e.Result;

            if (ret.FilesDeleted >= 0)
            {
                // Builds the summary one line per category, joined with CRLF. The integrated line
                // appears only for a positive count, while for counts taken from list sizes the
                // deleted and added lines appear even at zero; e.g. 0, 3, 2 gives "3 files marked
                // for delete from search" then "2 files added from search".
                string message = "";
                if ( ret.FilesIntegrated > 0 )
                {
                    message = string.Format("{0} files integrated from search", ret.FilesIntegrated.ToString());
                }

                string nextMessage;

                if ( ret.FilesDeleted >= 0)
                {
                    nextMessage = string.Format("{0} files marked for delete from search", ret.FilesDeleted.ToString());
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        message = nextMessage;
                    }
                    else
                    {
                        message = message + "\r\n" + nextMessage;
                    }
                }

                if ( ret.FilesAdded >= 0)
                {
                    nextMessage = string.Format("{0} files added from search", ret.FilesAdded.ToString());
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        message = nextMessage;
                    }
                    else
                    {
                        message = message + "\r\n" + nextMessage;
                    }
                }

                MessageBox.Show(message, "FINISHED", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Raised on the UI thread because RunWorkerAsync was called from the click handler there.
        /// </summary>
        void bg_UpdateProgress(object sender, ProgressChangedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).updateSyncStatus(p4.curState);
        }

        public void runDepotSearch(PerforceHelper _p4, string password, string source, string target, string label, bool isBranchSpec, bool isForceIntegrate)
        {
            searchCriteria searchInfo = new searchCriteria();

            searchInfo.password = password;
            searchInfo.source = source;
            searchInfo.target = target;
            searchInfo.label = label;
            searchInfo.isBranchSpec = isBranchSpec;
            searchInfo.isForceIntegrate = isForceIntegrate;

            p4 = _p4;

            // curState lives in the shared helper, so this refuses a second search while another
            // worker is still running, even though each click creates a new worker.
            if (p4.curState == searchState.idle)
            {
                p4.curState = searchState.searching;

                bg.DoWork += new DoWorkEventHandler(bg_DoWork);
                bg.ProgressChanged += new ProgressChangedEventHandler(bg_UpdateProgress);

                // Must be set before RunWorkerAsync, since ReportProgress throws when it is false.
                bg.WorkerReportsProgress = true;

                bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_WorkerCompleted);
                bg.RunWorkerAsync(searchInfo);
            }
            else
            {
                MessageBox.Show("Still performing perforce operation", "Cannot Perform Search", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
