/*
 * Holds the three lists GetDiffs sorts differences into: target-only files to delete, changed
 * files to force integrate, and source-only files to add.
 */
using System.Collections.Generic;
using Perforce.P4;

namespace PerforceDiffDeleterUI
{
    public class FileResults
    {
        public List<FileToAction> toDelete { get; set; }
        public List<FileToAction> toIntegrate { get; set; }
        public List<FileToAction> toAdd { get; set; }

        public FileResults()
        {
            toDelete = new List<FileToAction>();
            toIntegrate = new List<FileToAction>();
            toAdd = new List<FileToAction>();
        }
    }
}
