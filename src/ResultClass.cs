namespace PerforceDiffDeleterUI
{
    /// <summary>
    /// Counts start at -1, so a search whose login failed shows no FINISHED box.
    /// </summary>
    public class ResultClass
    {
        public int FilesIntegrated { get; set; }
        public int FilesDeleted { get; set; }
        public int FilesAdded { get; set; }

        public ResultClass()
        {
            FilesIntegrated = -1;
            FilesDeleted = -1;
            FilesAdded = -1;
        }
    }
}
