// Stand-in for the host program's control library (AlarmCenter.GWWpfCustomControlLibrary): the
// equipment template, the view windows, the info panel and the setting dialog. The host's views
// are not rebuilt: a view window is a plain window titled with the view's name.
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.Core;

namespace AlarmCenter.GWWpfCustomControlLibrary
{
    /// <summary>
    /// An equipment template: the placeholders %EquipNo%, %Ni% and %Ti% of the controls inside it
    /// read EquipNo, NoList and TxList.
    /// </summary>
    public class GWEquipControl : UserControl
    {
        public static readonly DependencyProperty EquipNoProperty =
            DependencyProperty.Register("EquipNo", typeof(int), typeof(GWEquipControl), new PropertyMetadata(-1));

        public static readonly DependencyProperty NoListProperty =
            DependencyProperty.Register("NoList", typeof(string), typeof(GWEquipControl));

        public static readonly DependencyProperty TxListProperty =
            DependencyProperty.Register("TxList", typeof(string), typeof(GWEquipControl));

        public int EquipNo
        {
            get { return (int)GetValue(EquipNoProperty); }
            set { SetValue(EquipNoProperty, value); }
        }

        public string NoList
        {
            get { return (string)GetValue(NoListProperty); }
            set { SetValue(NoListProperty, value); }
        }

        public string TxList
        {
            get { return (string)GetValue(TxListProperty); }
            set { SetValue(TxListProperty, value); }
        }
    }

    public static class GWPageViewContent
    {
        /// <summary>
        /// Creates the GWEquipControl subclass of that full name, found in the loaded assemblies;
        /// null when there is none.
        /// </summary>
        public static GWEquipControl ConstructTemplateEquip(string fullClassName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullClassName);
                if (type != null && typeof(GWEquipControl).IsAssignableFrom(type))
                    return (GWEquipControl)Activator.CreateInstance(type);
            }
            return null;
        }
    }

    /// <summary>
    /// The host's window for a view.
    /// </summary>
    public class GWPageWindow : Window
    {
        public GWPageWindow(string viewName)
        {
            Title = viewName;
            Width = 400;
            Height = 300;
        }
    }

    /// <summary>
    /// The host's info panel.
    /// </summary>
    public class InfoPad
    {
        public static readonly InfoPad Instance = new InfoPad();

        public string InfoConfigString { get; set; }
    }

    /// <summary>
    /// Asks the value of a "V" setting (a row of SetParm) and sends it.
    /// </summary>
    public class GWSetValueDialog : Window
    {
        public GWSetValueDialog(DataRow setParmRow, bool isSetAnswer)
        {
            Title = setParmRow["set_nm"].ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            var value = new TextBox { MinWidth = 160, Margin = new Thickness(8) };
            var ok = new Button { Content = ResourceService.GetString("AlarmCenter.UI.Button.OK"), IsDefault = true, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) =>
            {
                AlarmCenter.DataCenter.DataCenter.proxy.SetParm1_1(Convert.ToInt32(setParmRow["equip_no"]), Convert.ToInt32(setParmRow["set_no"]),
                    value.Text, AlarmCenter.DataCenter.DataCenter.LoginUser.UserName, isSetAnswer);
                Close();
            };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = Title, Margin = new Thickness(8) });
            panel.Children.Add(value);
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
