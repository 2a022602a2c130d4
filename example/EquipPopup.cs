using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlarmCenter.GWWpfCustomControlLibrary;
using AlarmCenter.PelleLia;

namespace PelleLia.Example
{
    /// <summary>
    /// A small equipment template that a control shows as its mouse-over popup.
    /// </summary>
    public class EquipPopup : GWEquipControl
    {
        public EquipPopup()
        {
            Content = new Border
            {
                Background = Brushes.LightYellow,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6),
                Child = new ValueLable { ValueExpression = "$C(%EquipNo%,1)", MeasurementUnit = "℃" }
            };
        }
    }
}
