using System.Windows;

namespace MSIXDeploy
{
    public enum Theme
    {
        Light,
        Dark
    }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static Theme currentTheme = Theme.Light;
    }
}
