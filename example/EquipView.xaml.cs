/*
 * Code-behind that only loads the view's XAML layout.
 */
using System.Windows.Controls;

namespace PelleLia.Example
{
    public partial class EquipView : UserControl
    {
        public EquipView()
        {
            InitializeComponent();
        }
    }
}
