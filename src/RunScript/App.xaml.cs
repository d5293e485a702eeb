using System.Windows;

namespace RunScript
{
    public partial class App : Application
    {
    }
}
