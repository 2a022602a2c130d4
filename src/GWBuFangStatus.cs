/*
 * Supplies a templated control whose tooltip follows a three-state IsBuFang value, plus a
 * converter that turns that value into status text. Once the template is applied, the control
 * binds its own ToolTip to IsBuFang through the converter. Null, false and true each map to their
 * own fixed text, and later changes update the tooltip. ShowBuFang is stored as a dependency
 * property but is not read by this code.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// 布防状态控件
    /// </summary>
    public class GWBuFangStatus : Control
    {
        #region 依赖属性
        /// <summary>
        /// 布防状态
        /// </summary>
        public static readonly DependencyProperty IsBuFangProperty =
            DependencyProperty.Register("IsBuFang", typeof (bool?), typeof (GWBuFangStatus),
                                        new UIPropertyMetadata(true));
        /// <summary>
        /// 显示标志
        /// </summary>
        public static readonly DependencyProperty ShowBuFangProperty =
            DependencyProperty.Register("ShowBuFang", typeof (bool), typeof (GWBuFangStatus),
                                        new UIPropertyMetadata(false));
        /// <summary>
        /// 布防状态
        /// </summary>
        [Category("AlarmCenter Properties"), Description("是否为布防状态")]
        public bool? IsBuFang
        {
            // IsBuFang defaults to true, so the tooltip shows the true-state text until a value is
            // set. Null is a real third state here, not an unset marker.
            get { return (bool?) GetValue(IsBuFangProperty); }
            set { SetValue(IsBuFangProperty, value); }
        }
        /// <summary>
        /// 显示标志
        /// </summary>
        [Category("AlarmCenter Properties"), Description("当为布防状态时是否显示")]
        public bool ShowBuFang
        {
            get { return (bool) GetValue(ShowBuFangProperty); }
            set { SetValue(ShowBuFangProperty, value); }
        }
        #endregion

        #region  构造函数
        /// <summary>
        /// 静态构造函数，用于替换控件样式
        /// </summary>
        static GWBuFangStatus()
        {
            //置换模板，仅对该控件有效
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof (GWBuFangStatus), new FrameworkPropertyMetadata(typeof (GWBuFangStatus)));
        }
        #endregion

        #region 函数重写
        /// <summary>
        /// 应用样式
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            BindToolTip();
        }

        /// <summary>
        /// 绑定提示文本ToolTipBinding.
        /// </summary>
        private void BindToolTip()
        {
            // Binding to this control's own IsBuFang keeps the tooltip in step with every later
            // change. SetBinding replaces any earlier ToolTip binding, so applying the template
            // again still leaves one binding.
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding("IsBuFang");
            binding.Source = this;
            binding.Converter = new IsBuFang2DescStringConverter();
            SetBinding(ToolTipProperty, binding);
        }
        #endregion
    }

    public class IsBuFang2DescStringConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects a bool or null, as the IsBuFang binding delivers. The three branches below
            // cover every value of a bool?.
            var b = (bool?) value;
            var result = "";
            if (b == null)
            {
                result = "部分撤防";
            }
            else if (b == false)
            {
                result = "撤防";
            }
            else if (b == true)
            {
                result = "布防";
            }
            return result;
        }

        /// <summary>
        /// The tooltip binding only reads IsBuFang, so converting text back to a state is not
        /// supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
