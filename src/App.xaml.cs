using System.Windows;

namespace PerforceDiffDeleterUI
{
    /// <summary>
    /// Starts MainWindow, which becomes Application.Current.MainWindow for the worker's progress
    /// reports.
    /// </summary>
    public partial class App : Application
    {
    }
}
