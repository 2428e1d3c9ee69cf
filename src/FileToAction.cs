using Perforce.P4;

namespace PerforceDiffDeleterUI
{
    /// <summary>
    /// One file that the diff found, with what is to be done to it. The specs are null for
    /// files to delete.
    /// </summary>
    public class FileToAction
    {
        public FileAction fileAction { get; set; }
        public string filename { get; set; }
        public VersionSpec version { get; set; }
        public FileSpec toFileSpec { get; set; }
        public FileSpec fromFileSpec { get; set; }
    }
}
