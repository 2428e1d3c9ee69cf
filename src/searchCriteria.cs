/*
 * Carries one search's inputs from the window to the background worker as the single
 * RunWorkerAsync argument.
 */
using System.Windows;

namespace PerforceDiffDeleterUI
{
    public class searchCriteria
    {
        public string source { get; set; }
        public string target { get; set; }
        public string label { get; set; }
        public string password { get; set; }
        public bool isBranchSpec { get; set; }
        public bool isForceIntegrate { get; set; }
    }
}
