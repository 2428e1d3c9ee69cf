/*
 * The three things the tool can do to a file that differs.
 */
namespace PerforceDiffDeleterUI
{
    public enum FileAction
    {
        ToDelete,
        ToForceIntegrate,
        ToAdd
    }
}
