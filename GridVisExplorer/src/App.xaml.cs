/*
 * Starts the application by opening MainWindow once the base startup has run.
 */
using System.Windows;
using GridVisExplorer.View;

namespace GridVisExplorer
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
