using System.Windows;

namespace PelleLia.Example
{
    /// <summary>
    /// The host's window: shown empty, it loads the equipment view once shown, so that the view's
    /// placeholder bindings resolve before its controls' templates are applied.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Content = new EquipView();
        }
    }
}
