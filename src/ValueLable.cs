/*
 * Draws a label whose text and alarm state follow live expressions evaluated by ExpressionEval.
 * ValueExpression, AlarmExpression and HideExpression each have their own evaluator. When one of
 * them changes, GWControlStatic.BindingBrireraExpression runs on it first, and the control then
 * binds that evaluator's Result to MyContent or IsAlarm, or hands it to the hide logic. MyContent
 * can pass through ValueExpressionResultConverter, which maps results to the texts listed in
 * ConvertedValues. OnApplyTemplate repeats the value and alarm binding, so properties set before
 * the template loads are bound again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using AlarmCenter.DataCenter;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.Generic;
using ExpressionEvaluation;

namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// 用于绘制实时值标签。
    /// </summary>
    [Category("AlarmCenter Properties"),Description("用于绘制实时值标签。")]
    public class ValueLable : Control,IGWControl
    {

        #region ValueExpression
        /// <summary>
        /// Every change to ValueExpression rebuilds the MyContent binding; an empty string leaves
        /// MyContent without a new binding.
        /// </summary>
        public static readonly DependencyProperty ValueExpressionProperty =
        DependencyProperty.Register("ValueExpression", typeof(string),
        typeof(ValueLable), new UIPropertyMetadata(string.Empty, OnValueExpressionChanged));


        private static void OnValueExpressionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueLable thisvalue = d as ValueLable;
            if (thisvalue != null)
            {
                // This must run before BindValueExpression. The rebind reads ValueExpression
                // again, so it picks up whatever BindingBrireraExpression left in the property.
                GWControlStatic.BindingBrireraExpression(thisvalue, thisvalue.ValueExpression, ValueExpressionProperty);
                thisvalue.BindValueExpression();
            }

        }

        /// <summary>
        /// 内容表达式，在设备模版中支持%EquipNo%占位符。
        /// </summary>
        [Category("AlarmCenter Properties"), Description("内容表达式，在设备模版中支持%EquipNo%占位符。")]
        public string ValueExpression
        {
            set
            {
                SetValue(ValueExpressionProperty, value);
            }
            get
            {
                return (string)GetValue(ValueExpressionProperty);
            }
        }
        #endregion

        #region ConvertNeeded
        /// <summary>
        /// There is no change callback here, so a new value takes effect only at the next rebind,
        /// caused by a change to ValueExpression or ConvertedValues or by OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty ConvertNeededProperty =
                DependencyProperty.Register("ConvertNeeded", typeof(bool),
                typeof(ValueLable), new UIPropertyMetadata(false));

        /// <summary>
        /// 内容表达式的结果是否需要经过转换，默认为否。
        /// </summary>
        [Description("内容表达式的结果是否需要经过转换，默认为否。"), Category("AlarmCenter Properties")]
        public bool ConvertNeeded
        {
            get
            {
                return (bool)GetValue(ConvertNeededProperty);
            }
            set
            {
                SetValue(ConvertNeededProperty, value);
            }
        }
        #endregion

        #region ConvertedValues
        public static readonly DependencyProperty ConvertedValuesProperty =
        DependencyProperty.Register("ConvertedValues", typeof(string),
        typeof(ValueLable), new UIPropertyMetadata(string.Empty, OnConvertedValuesChanged));

        private static void OnConvertedValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueLable thisvalue = d as ValueLable;
            if (thisvalue!=null)
            {
                // A rebind is needed because the existing binding keeps the ConverterParameter it
                // was built with, so a new ConvertedValues would never reach it.
                thisvalue.BindValueExpression();
            }
        }
        /// <summary>
        /// 内容表达式的结果及其对应转换值，例如0/通讯故障+1/通讯正常+2/有报警+其它状态
        /// </summary>
        [Category("AlarmCenter Properties"), Description("内容表达式的结果及其对应转换值，例如0/通讯故障+1/通讯正常+2/有报警+其它状态。")]
        public string ConvertedValues
        {
            set
            {
                SetValue(ConvertedValuesProperty, value);
            }
            get
            {
                return (string)GetValue(ConvertedValuesProperty);
            }
        }
        #endregion

        #region AlarmExpression
        public static readonly DependencyProperty AlarmExpressionProperty =
                DependencyProperty.Register("AlarmExpression", typeof(string),
                typeof(ValueLable), new UIPropertyMetadata(string.Empty, OnAlarmExpressionChanged));

        private static void OnAlarmExpressionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueLable thisvalue = d as ValueLable;
            if (thisvalue != null)
            {
                // Same order as the value path: BindingBrireraExpression first, then
                // BindAlarmExpression, which reads AlarmExpression again and so sees what the
                // first call left there.
                GWControlStatic.BindingBrireraExpression(thisvalue, thisvalue.AlarmExpression, AlarmExpressionProperty);
                thisvalue.BindAlarmExpression();
            }
        }

        /// <summary>
        /// 报警表达式，在设备模版中支持%EquipNo%占位符。
        /// </summary>
        [Category("AlarmCenter Properties"), Description("报警表达式，在设备模版中支持%EquipNo%占位符。")]
        public string AlarmExpression
        {
            set
            {
                SetValue(AlarmExpressionProperty, value);
            }
            get
            {
                return (string)GetValue(AlarmExpressionProperty);
            }
        }
        #endregion

        #region IsAlarm
        public static readonly DependencyProperty IsAlarmProperty =
                DependencyProperty.Register("IsAlarm", typeof(bool),
                typeof(ValueLable), new UIPropertyMetadata(null));

        /// <summary>
        /// 是否处于报警状态
        /// </summary>
        [Description("是否处于报警状态"),Category("AlarmCenter Properties")]
        public bool IsAlarm
        {
            // Private setter: the value comes from AlarmExpr's Result through the binding made in
            // BindAlarmExpression.
            private set
            {
                SetValue(IsAlarmProperty, value);
            }
            get
            {
                return (bool)GetValue(IsAlarmProperty);
            }
        }
        #endregion

        #region AlarmForeground
        /// <summary>
        /// Nothing in this class reads the three alarm brushes; they are only stored as properties.
        /// </summary>
        public static readonly DependencyProperty AlarmForegroundProperty =
                DependencyProperty.Register("AlarmForeground", typeof(Brush),
                typeof(ValueLable), new UIPropertyMetadata(null));
        /// <summary>
        /// 报警时的前景色
        /// </summary>
        [Category("AlarmCenter Properties"), Description("报警时的前景色")]
        public Brush AlarmForeground
        {
            set
            {
                SetValue(AlarmForegroundProperty, value);
            }
            get
            {
                return (Brush)GetValue(AlarmForegroundProperty);
            }
        }
        #endregion

        #region AlarmBackgroud
        public static readonly DependencyProperty AlarmBackgroudProperty =
                DependencyProperty.Register("AlarmBackgroud", typeof(Brush),
                typeof(ValueLable), new UIPropertyMetadata(null));
        /// <summary>
        /// 报警时的背景色
        /// </summary>
        [Category("AlarmCenter Properties"), Description("报警时的背景色")]
        public Brush AlarmBackgroud
        {
            set
            {
                SetValue(AlarmBackgroudProperty, value);
            }
            get
            {
                return (Brush)GetValue(AlarmBackgroudProperty);
            }
        }
        #endregion

        #region AlarmBorderBrush
        public static readonly DependencyProperty AlarmBorderBrushProperty =
                DependencyProperty.Register("AlarmBorderBrush", typeof(Brush),
                typeof(ValueLable), new UIPropertyMetadata(null));
        /// <summary>
        /// 报警时的边框色
        /// </summary>
        [ Description("报警时的边框色"),Category("AlarmCenter Properties")]
        public Brush AlarmBorderBrush
        {
            set
            {
                SetValue(AlarmBorderBrushProperty, value);
            }
            get
            {
                return (Brush)GetValue(AlarmBorderBrushProperty);
            }
        }
        #endregion

        #region CornerRadius
        public static readonly DependencyProperty CornerRadiusProperty =
                DependencyProperty.Register("CornerRadius", typeof(int),
                typeof(ValueLable), new UIPropertyMetadata(null));
        /// <summary>
        /// 圆角半径。
        /// </summary>
        [Category("AlarmCenter Properties"), Description("圆角半径。")]
        public int CornerRadius
        {
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
            get
            {
                return (int)GetValue(CornerRadiusProperty);
            }
        }
        #endregion

        #region ShowLinearBorder
        public static readonly DependencyProperty ShowLinearBorderProperty =
                DependencyProperty.Register("ShowLinearBorder", typeof(bool),
                typeof(ValueLable), new UIPropertyMetadata(null));

        /// <summary>
        /// 是否显示透明渐变效果。
        /// </summary>
        [Category("AlarmCenter Properties"), Description("是否显示透明渐变效果。")]
        public bool ShowLinearBorder
        {
            set
            {
                SetValue(ShowLinearBorderProperty, value);
            }
            get
            {
                return (bool)GetValue(ShowLinearBorderProperty);
            }
        }
        #endregion

        #region MyContent
        /// <summary>
        /// Shows the placeholder text Value until BindValueExpression binds it to ValueExpr's
        /// Result.
        /// </summary>
        public static readonly DependencyProperty MyContentProperty =
                DependencyProperty.Register("MyContent", typeof(string),
                typeof(ValueLable), new UIPropertyMetadata("Value"));

        /// <summary>
        /// ValueLabel实时显示的内容结果。
        /// </summary>
        [Description("ValueLabel实时显示的内容结果。"),Category("AlarmCenter Properties")]
        public string MyContent
        {
            set
            {
                SetValue(MyContentProperty, value);
            }
            get
            {
                return (string)GetValue(MyContentProperty);
            }
        }
        #endregion

        #region MeasurementUnit
        /// <summary>
        /// Stored only; no code in this class combines the unit with MyContent.
        /// </summary>
        public static readonly DependencyProperty MeasurementUnitProperty =
                DependencyProperty.Register("MeasurementUnit", typeof(string),
                typeof(ValueLable), new UIPropertyMetadata(null));
        /// <summary>
        /// Value后面的附加单位
        /// </summary>
        [Category("AlarmCenter Properties"), Description("Value后面的附加单位")]
        public string MeasurementUnit
        {
            set
            {
                SetValue(MeasurementUnitProperty, value);
            }
            get
            {
                return (string)GetValue(MeasurementUnitProperty);
            }
        }
        #endregion

        #region HideExpression
        public static readonly DependencyProperty HideExpressionProperty =
        DependencyProperty.Register("HideExpression", typeof(string),
        typeof(ValueLable), new UIPropertyMetadata(null, OnHideExpressionPropertyChanged));

        private static void OnHideExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ValueLable thisvalue = d as ValueLable;
            if (thisvalue != null && e.NewValue != e.OldValue)
            {
                // Unlike the value and alarm expressions, the hide binding is made by
                // GWControlStatic.BindHideExpression, which receives this control's HideExpr
                // evaluator.
                GWControlStatic.BindingBrireraExpression(thisvalue, thisvalue.HideExpression, HideExpressionProperty);
                GWControlStatic.BindHideExpression(thisvalue, thisvalue.HideExpr);
            }

        }
        [Category("AlarmCenter Properties"), Description("控件隐藏表达式；在设备模版中支持%EquipNo%占位符。")]
        public string HideExpression
        {
            set
            {
                SetValue(HideExpressionProperty, value);
            }
            get
            {
                return (string)GetValue(HideExpressionProperty);
            }
        }
        #endregion
        /// <summary>
        /// Overriding the default style key makes WPF apply this control's own style and template
        /// instead of Control's.
        /// </summary>
        static ValueLable()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueLable),
                new FrameworkPropertyMetadata(typeof(ValueLable)));
            
        }
        /// <summary>
        /// Evaluator for HideExpression; it is handed to GWControlStatic.BindHideExpression instead
        /// of being bound in this class.
        /// </summary>
        private ExpressionEval HideExpr;

        public ValueLable()
        {
            // Each expression gets its own evaluator, so the three bindings never share a Result;
            // each evaluator is built with a flag that is false in design mode.
            this.HideExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            this.ValueExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            this.AlarmExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
        }

        public override void OnApplyTemplate()
        {
            // The value and alarm bindings are made again once the template is applied, which
            // covers properties set before it; SetBinding replaces any earlier binding on the same
            // property.
            base.OnApplyTemplate();
            BindAlarmExpression();
            BindValueExpression();
        }

        
        #region ValueExpression
        /// <summary>
        /// Evaluator for ValueExpression; its Result is the source of the MyContent binding.
        /// </summary>
        private ExpressionEval ValueExpr;
        private void BindValueExpression()
        {
            // With an empty expression no binding is made, and MyContent keeps its current value
            // or binding.
            if (!string.IsNullOrEmpty(ValueExpression))
            {
                this.ValueExpr.Expression = this.ValueExpression;
                // Evaluate runs before the binding is made, so the binding's first read of Result
                // comes after one evaluation.
                this.ValueExpr.Evaluate();
                Binding b = new Binding("Result");
                b.Source = this.ValueExpr;
                // ConvertNeeded and ConvertedValues are read at this point and copied into the
                // binding, which is why later changes need a rebind.
                if (this.ConvertNeeded)
                {
                    b.Converter = new ValueExpressionResultConverter();
                    b.ConverterParameter = this.ConvertedValues;
                }
                this.SetBinding(MyContentProperty, b);
            }
        }
        #endregion

        #region AlarmExpression
        /// <summary>
        /// Evaluator for AlarmExpression; its Result is the source of the IsAlarm binding.
        /// </summary>
        private ExpressionEval AlarmExpr;

        private void BindAlarmExpression()
        {
            if (!string.IsNullOrEmpty(AlarmExpression))
            {
                this.AlarmExpr.Expression = this.AlarmExpression;
                this.AlarmExpr.Evaluate();
                // Result goes to IsAlarm with no converter, so it is used as the bool value just
                // as it is.
                Binding b = new Binding("Result");
                b.Source = this.AlarmExpr;
                this.SetBinding(ValueLable.IsAlarmProperty, b);
            }
            else
                this.IsAlarm =(bool)IsAlarmProperty.DefaultMetadata.DefaultValue;
        }
        #endregion
    }

    /// <summary>
    /// Maps an expression result to a display text using the list passed as ConverterParameter, in
    /// the form key/text+key/text+default.
    /// </summary>
    public class ValueExpressionResultConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string valueText = value.ToString();
                string convertedValues = parameter.ToString();
                Dictionary<string, string> binds = new Dictionary<string, string>();
                // Splitting on both / and + yields alternating keys and texts: for example,
                // 0/Off+1/On+Other gives 0, Off, 1, On, Other, which is two pairs plus a default.
                string[] ss = convertedValues.Split("/+".ToCharArray());
                // Integer division counts the full pairs; with five entries the loop runs twice,
                // and the fifth entry is left over for the default.
                for (int i = 0; i < ss.Length / 2; i++)
                {
                    binds.Add(ss[2 * i], ss[2 * i + 1]);
                }
                // An odd count leaves a trailing default text; with an even count, as in
                // 0/Off+1/On, an unlisted result is shown as its own text.
                if (ss.Length % 2 == 1)
                    binds.Add("GWDefaultConvertValue", ss[ss.Length - 1]);
                else
                    binds.Add("GWDefaultConvertValue", valueText);

                // Keys are matched as exact strings against value.ToString(): with
                // 0/Off+1/On+Other, 1 gives On and 7 gives Other, while 1.0 does not match 1. An
                // empty parameter splits into a single empty entry and so gives an empty default.
                if (binds.ContainsKey(valueText))
                    return binds[valueText];
                else
                    return binds["GWDefaultConvertValue"];
            }
            catch (Exception)
            {
            }
            // Any failure ends here and returns null, including a null value or parameter and a
            // key listed twice, because Dictionary.Add throws on a duplicate, as it also does for
            // a listed key named GWDefaultConvertValue.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


}
