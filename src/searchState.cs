namespace PerforceDiffDeleterUI
{
    /// <summary>
    /// Whether a search is running; a search starts only when idle.
    /// </summary>
    public enum searchState
    {
        idle,
        searching
    }
}
