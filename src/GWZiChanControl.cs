/*
 * Shows and edits one record of GWZiChanTable in a templated control, which can also sit in its
 * own borderless GWZiChanWindow. Setting ZiChanID loads the matching row into dt and makes that
 * row the DataContext for the template's bindings. It also binds ZiChanWeiHu to the item's m_ZCDay
 * through ZiChanWeiHuConverter. OnApplyTemplate then wires the template's parts: it empties the
 * layout when the server lacks the needed support, and enables closing and dragging only inside
 * GWZiChanWindow. It shows the save button only to users allowed to open the assets-management
 * add-in, and saving writes dt back through db_proxy.UpdateTable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using AlarmCenter.DataCenter;
using System.Windows.Data;
using System.ComponentModel;
using System.Data;
using AlarmCenter.Core;
using System.IO;
using ICSharpCode.Core;

namespace AlarmCenter.PelleLia
{
    public class GWZiChanControl : Control
    {

        #region 可取资源

        /// <summary>
        /// Captions are read from the resource service once, when the class is first used, so they
        /// follow the language active at that moment; they are public static so other code can read
        /// them, and GWZiChanWindow takes sAssetWinTitle for its title.
        /// </summary>
        public static string sAssetWinTitle = ResourceService.GetString("AlarmCenter.bin.PelleLia.sAssetWinTitle");
        public static string sLastEditer = ResourceService.GetString("AlarmCenter.bin.PelleLia.sLastEditer");
        public static string sZCID = ResourceService.GetString("AlarmCenter.bin.PelleLia.sZCID");
        public static string sZCName = ResourceService.GetString("AlarmCenter.bin.PelleLia.sZCName");
        public static string sSBXH = ResourceService.GetString("AlarmCenter.bin.PelleLia.sSBXH");
        public static string sAZWZ = ResourceService.GetString("AlarmCenter.bin.PelleLia.sAZWZ");
        public static string sGHCJ = ResourceService.GetString("AlarmCenter.bin.PelleLia.sGHCJ");
        public static string sGMRQ = ResourceService.GetString("AlarmCenter.bin.PelleLia.sGMRQ");
        public static string sBXQX = ResourceService.GetString("AlarmCenter.bin.PelleLia.sBXQX");
        public static string sWHZQ = ResourceService.GetString("AlarmCenter.bin.PelleLia.sWHZQ");
        public static string sZJWH = ResourceService.GetString("AlarmCenter.bin.PelleLia.sZJWH");
        public static string sLXRY = ResourceService.GetString("AlarmCenter.bin.PelleLia.sLXRY");
        public static string sLXDH = ResourceService.GetString("AlarmCenter.bin.PelleLia.sLXDH");
        public static string sLXYX = ResourceService.GetString("AlarmCenter.bin.PelleLia.sLXYX");
        public static string Days = ResourceService.GetString("AlarmCenter.UI.Day");
       
        #endregion 可取资源


        /// <summary>
        /// Changing ZiChanID is what loads the data; the default null loads nothing.
        /// </summary>
        public static readonly DependencyProperty ZiChanIDProperty =
            DependencyProperty.Register("ZiChanID", typeof(string),
            typeof(GWZiChanControl), new UIPropertyMetadata(null,OnZiChanIDPropertyChanged));

       

        /// <summary>
        /// Table from the most recent lookup; the save handler writes it back only when it holds
        /// exactly one row.
        /// </summary>
        private DataTable dt = null;

        private static void OnZiChanIDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWZiChanControl thiszc = d as GWZiChanControl;
            // A blank or whitespace-only id does nothing, so the previous row, DataContext and dt
            // all stay in place.
            if (thiszc != null && e.NewValue != e.OldValue && !string.IsNullOrWhiteSpace(thiszc.ZiChanID))
            {
                // Single quotes in the id are doubled so they stay inside the SQL string literal,
                // e.g. A'1 becomes 'A''1'. dt is replaced before the row count is checked, so
                // after a failed lookup btnSave_Click finds no single row and saves nothing.
                thiszc.dt = DataCenter.DataCenter.db_proxy.GetDataTableFromSQL(string.Format("Select * From GWZiChanTable Where ZiChanID='{0}'", thiszc.ZiChanID.Replace("'", "''")));
                // Exactly one row is required; no row, several rows or a null table all go to the
                // error log and leave DataContext and ZiChanWeiHu as they were.
                if (thiszc.dt != null && thiszc.dt.Rows.Count == 1)
                {
                    // A DataRowView as DataContext lets template bindings name the table's
                    // columns, and edits made through those bindings land in the DataRow held by
                    // dt.
                    thiszc.DataContext = thiszc.dt.DefaultView[0];
                    
                    // Bound only after a row was found, so an id with no row never gets a
                    // maintenance flag.
                    thiszc.BindZiChanWeiHu();
                }
                else
                {
                    string strmessage = string.Format("数据库中不存在资产编号为{0}的资产。", thiszc.ZiChanID);
                    DataCenter.DataCenter.WriteLogFile(strmessage, LogType.LERROR);
                }

            }

        }

        /// <summary>
        /// The ZiChanID of the window
        /// </summary>
        [Description("The ZiChanID of the window"),Category("AlarmCenter Properties")]
        public string ZiChanID
        {
            set
            {
                SetValue(ZiChanIDProperty, value);
            }
            get
            {
                return (string)GetValue(ZiChanIDProperty);
            }
        }
        #region ZiChanWeiHu
        public static readonly DependencyProperty ZiChanWeiHuProperty =
                DependencyProperty.Register("ZiChanWeiHu", typeof(bool),
                typeof(GWZiChanControl), new UIPropertyMetadata(false));
        /// <summary>
        /// 资产是否需要进行维护
        /// </summary>
        [Category("AlarmCenter Properties"), Description("资产是否需要进行维护")]
        public bool ZiChanWeiHu
        {
            // Only the binding made in BindZiChanWeiHu drives this value; without it the flag
            // stays at its default false.
            private set
            {
                SetValue(ZiChanWeiHuProperty, value);
            }
            get
            {
                return (bool)GetValue(ZiChanWeiHuProperty);
            }
        }

        private void BindZiChanWeiHu()
        {
            myZCItem zc;
            // The item comes from Proxy_DataCenter.ZCItemDict under the same id; with no entry no
            // binding is made and the flag keeps its previous value.
            if (this.ZiChanID != null && Proxy_DataCenter.ZCItemDict.TryGetValue(this.ZiChanID, out zc))
            {
                // m_ZCDay passes through ZiChanWeiHuConverter: for example 5 gives false, while 0
                // or -1 gives true.
                Binding b = new Binding("m_ZCDay");
                b.Source = zc;
                b.Converter = new ZiChanWeiHuConverter();
                this.SetBinding(ZiChanWeiHuProperty, b);
            }
        }
        #endregion

        #region IsEditMode
        public static readonly DependencyProperty IsEditModeProperty =
                DependencyProperty.Register("IsEditMode", typeof(bool),
                typeof(GWZiChanControl), new UIPropertyMetadata(true));
        /// <summary>
        /// 资产信息是否处于可编辑状态
        /// </summary>
        [Category("AlarmCenter Properties"), Description("资产信息是否处于可编辑状态")]
        public bool IsEditMode
        {
            private set
            {
                SetValue(IsEditModeProperty, value);
            }
            get
            {
                return (bool)GetValue(IsEditModeProperty);
            }
        }
        #endregion
        /// <summary>
        /// Overriding the default style key makes WPF look up this control's own style and template
        /// instead of Control's; OnApplyTemplate depends on that template supplying LayoutRoot,
        /// Grid_TitleBar, btnClose and Btn_Save.
        /// </summary>
        static GWZiChanControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GWZiChanControl),
                new FrameworkPropertyMetadata(typeof(GWZiChanControl)));
        }

        public GWZiChanControl()
        {
            // Merges the shared theme resources into this control's own resources, so resource
            // lookups from the control and its template find the theme entries.
            this.Resources.MergedDictionaries.Add(AlarmCenterTheme.ThemeResources);
           
        }



        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            {
                // Design mode skips everything below, which reads the data center, the proxy and
                // the logged-in user.
                if (DesignerProperties.GetIsInDesignMode(this))
                {
                    return;
                }

                // When the proxy is up but SupportZCGL reports false, the whole template content
                // is removed and the control shows nothing; when the proxy is not up, setup goes
                // on as usual.
                if(DataCenter.DataCenter.ProxyIsOk && !DataCenter.DataCenter.proxy.SupportZCGL())
                {
                    Grid LayoutRoot = this.GetTemplateChild("LayoutRoot") as Grid;
                    LayoutRoot.Children.Clear();
                    return ;
                }

                // The close button and title-bar dragging are wired only when the parent is
                // GWZiChanWindow, a window with no border of its own; hosted elsewhere, these
                // parts keep the template's settings.
                if (this.Parent is GWZiChanWindow)
                {
                    Button btnClose = this.GetTemplateChild("btnClose") as Button;
                    btnClose.Visibility = Visibility.Visible;
                    btnClose.Click += new RoutedEventHandler(btnClose_Click);

                    Grid gridtitle = this.GetTemplateChild("Grid_TitleBar") as Grid;
                    gridtitle.MouseMove += new MouseEventHandler(titlebar_MouseMove);
                }

                Button btnsave = this.GetTemplateChild("Btn_Save") as Button;
                
                // Saving needs the right to open the assets-management add-in page; without it the
                // button is collapsed and edits made in the form are never written.
                if (DataCenter.DataCenter.LoginUser.CanOpen2Addin("AlarmCenter.GWAssetsManagement.GWAssetsManagementPage"))
                {
                    btnsave.Visibility = Visibility.Visible;
                    btnsave.Content = ResourceService.GetString("AlarmCenter.UI.Button.Save");
                    btnsave.Click += new RoutedEventHandler(btnSave_Click);
                }
                else
                {
                    btnsave.Visibility = Visibility.Collapsed;
                }

            }
        }

        /// <summary>
        /// The template binds the asset's values two-way to the row of dt, so dt holds the edits.
        /// With no asset id, or none found, no row was loaded and there is nothing to save.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (dt != null && dt.Rows.Count == 1)
                DataCenter.DataCenter.db_proxy.UpdateTable(dt);
        }

       

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            GWZiChanWindow g = this.Parent as GWZiChanWindow;
            if (g != null)
                g.Close();
        }

        private void titlebar_MouseMove(object sender, MouseEventArgs e)
        {
            GWZiChanWindow g = this.Parent as GWZiChanWindow;
            // DragMove is called only while the left button is held, since WPF's Window.DragMove
            // requires the left mouse button to be down.
            if (g != null && e.LeftButton == MouseButtonState.Pressed)
            {
                g.DragMove();
            }
        }
    }

    /// <summary>
    /// Turns a picture id into an image by fetching its bytes from the server and decoding them
    /// with ImageSourceConverter.
    /// </summary>
    public class ZiChanImageConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
                
                string PicID = value.ToString();
                // Any SystemException, such as a null byte array or bytes that cannot be decoded,
                // yields null, so the image element shows nothing instead of the conversion
                // throwing.
                try
                {
                    byte[] bs = DataCenter.DataCenter.proxy.GetImageFromSvr(PicID);
                    MemoryStream ms = new MemoryStream(bs);
                    ImageSourceConverter isc = new ImageSourceConverter();
                    ImageSource imgsource = (ImageSource)isc.ConvertFrom(ms);
                return imgsource;
                }
                catch (System.SystemException)
                {
                    return null;
                }

           
        }

        /// <summary>
        /// Converting back is not supported, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// 资产是否需要进行维护: true when no days are left until the next maintenance (m_ZCDay 0 or
    /// fewer).
    /// </summary>
    public class ZiChanWeiHuConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToInt32 maps a null m_ZCDay to 0, which counts as needing maintenance; a
            // string that is not a number throws.
            return System.Convert.ToInt32(value) <= 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The window of one asset. Its GWZiChanControl shows its own title bar, which drags the
    /// window, and its own close button, so the window has no border and takes the control's size.
    /// </summary>
    public class GWZiChanWindow : Window
    {
        public GWZiChanWindow(string ziChanID)
        {
            Title = GWZiChanControl.sAssetWinTitle;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Assigning Content makes the control the window's logical child, so its Parent is
            // GWZiChanWindow by the time OnApplyTemplate runs; setting ZiChanID in the initializer
            // already loads the row at construction.
            Content = new GWZiChanControl { ZiChanID = ziChanID };
        }
    }
}
