/*
 * Drives the search window around one shared PerforceHelper. The constructor tries a login with an
 * existing ticket, and the password box stays usable only if that fails. A search click validates
 * the form, turns folder paths into recursive depot paths and hands everything to a new
 * P4BackgroundWorker. The worker calls back through updateSyncStatus to toggle the search button.
 * Closing the window disconnects the helper.
 */
using Perforce.P4;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace PerforceDiffDeleterUI
{
    public partial class MainWindow : Window
    {
        PerforceHelper _p4;

        public MainWindow()
        {
            InitializeComponent();

            _p4 = new PerforceHelper();

            // The overload without a password only checks for an existing login, so success means
            // no password is needed and the box is locked.
            if (!_p4.SetupPerforce())
            {
                _p4.setup = false;
            }
            else
            {
                PasswordPBox.IsEnabled = false;
                _p4.setup = true;
            }
        }

        private void RunSearch_Click(object sender, RoutedEventArgs e)
        {
            // A password is demanded only while setup is false; once the worker logs in
            // successfully it sets setup to true, so later searches skip this check.
            if (!_p4.setup && string.IsNullOrWhiteSpace(PasswordPBox.Password))
            {
                MessageBox.Show("Perforce Password Not supplied", "No Password Supplied", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (string.IsNullOrWhiteSpace(SourceTextBox.Text))
            {
                MessageBox.Show("Missing Source Directory", "No Source Directory", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Target is disabled in branch spec mode, where only the spec name in the source
                // box is used, so it is required only in path mode.
                if (TargetTextBox.IsEnabled)
                {
                    if (string.IsNullOrWhiteSpace(TargetTextBox.Text))
                    {
                        MessageBox.Show("Missing Target Directory", "No Target Directory", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                if (string.IsNullOrWhiteSpace(LabelTextBox.Text))
                {
                    MessageBox.Show("Missing Label Name", "No Label Supplied", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    string sourceLoc;
                    string destLoc;

                    if (isBranchSpec.IsChecked == false)
                    {
                        if (!TargetTextBox.Text.StartsWith("//") || !SourceTextBox.Text.StartsWith("//"))
                        {
                            MessageBox.Show("Source and target directories must be specified by perforce location", "Incorrect format", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    sourceLoc = SourceTextBox.Text;
                    destLoc = TargetTextBox.Text;

                    // Folder paths get a trailing slash and the recursive wildcard, e.g.
                    // //depot/main becomes //depot/main/...; branch spec names are passed through
                    // unchanged.
                    if (isBranchSpec.IsChecked == false)
                    {
                        if (!sourceLoc.EndsWith("/")) sourceLoc = sourceLoc + "/";
                        if (sourceLoc != "") sourceLoc = sourceLoc + "...";

                        if (!destLoc.EndsWith("/")) destLoc = destLoc + "/";
                        if (destLoc != "") destLoc = destLoc + "...";
                    }

                    // A new worker is made per click; overlapping searches are refused inside
                    // runDepotSearch through the helper's shared curState.
                    P4BackgroundWorker worker = new P4BackgroundWorker();
                    worker.runDepotSearch(_p4, PasswordPBox.Password, sourceLoc, destLoc, LabelTextBox.Text, isBranchSpec.IsChecked.Value, isForceIntegrate.IsChecked.Value);
                }
            }
        }

        /// <summary>
        /// Called from the worker's progress and error handlers; any state other than searching
        /// re-enables the button.
        /// </summary>
        public void updateSyncStatus(searchState newState)
        {
            if (newState == searchState.searching)
            {
                RunSearch.IsEnabled = false;
                RunSearch.Content = "Searching";
            }
            else
            {
                RunSearch.IsEnabled = true;
                RunSearch.Content = "Search";
            }
        }

        /// <summary>
        /// Branch spec mode reuses the source box for the spec name and disables target, which also
        /// drops the target checks in RunSearch_Click.
        /// </summary>
        private void isBranchSpec_Checked(object sender, RoutedEventArgs e)
        {
            sourceLabel.Content = "Branch Spec";
            TargetTextBox.IsEnabled = false;
        }
        private void isBranchSpec_Unchecked(object sender, RoutedEventArgs e)
        {
            sourceLabel.Content = "Source";
            TargetTextBox.IsEnabled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _p4.ClosePerforce();
        }
    }
}
