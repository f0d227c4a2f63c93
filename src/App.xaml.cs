/*
 * Application class whose Startup handler is declared but does no work, so nothing happens here
 * before the main window opens.
 */
using System.Windows;

namespace WpfApp5
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }
    }


   
}
