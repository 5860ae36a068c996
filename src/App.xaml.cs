using System.Windows;

namespace Tf_Wpf_OmegaCsv_Client
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }

}
