/*
 * Drives a ProgressBar-based bar from text expressions. When ValueExpression or AlarmExpression is
 * set, the text goes to GWControlStatic.BindingBrireraExpression, then into a per-control
 * ExpressionEval, which is evaluated. OnApplyTemplate binds each evaluator's Result to the bar:
 * the value evaluator through BarValueDoubleConverter into Value, and the alarm evaluator into
 * IsAlarm. A change of IsAlarm swaps Foreground between AlarmBrush and NormalBrush. HideExpression
 * starts the same way, but its evaluator is handed to GWControlStatic.BindHideExpression instead
 * of being bound here.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Markup;
using ExpressionEvaluation;
using System.Globalization;

namespace AlarmCenter.PelleLia
{
    [Description("用于绘制柱状图。")]
    [Category("AlarmCenter Properties")]
    public class GWChart_Bar : ProgressBar, IGWControl
    {
        /// <summary>
        /// Points the default style key at this type, so WPF looks up the style and template keyed
        /// by GWChart_Bar rather than the ProgressBar one.
        /// </summary>
        static GWChart_Bar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GWChart_Bar),
                new FrameworkPropertyMetadata(typeof(GWChart_Bar)));
        }

        /// <summary>
        /// 柱状图Value值表达式；在设备模版中支持%EquipNo%占位符
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("柱状图Value值表达式；在设备模版中支持%EquipNo%占位符")]
        public string ValueExpression
        {
            get { return (string)GetValue(ValueExpressionProperty); }
            set { SetValue(ValueExpressionProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string; WPF calls the callback only when the value actually
        /// changes, so assigning the same text again does not re-evaluate.
        /// </summary>
        public static readonly DependencyProperty ValueExpressionProperty =
                    DependencyProperty.Register("ValueExpression", typeof(string), typeof(GWChart_Bar),
                    new PropertyMetadata(string.Empty,
                        new PropertyChangedCallback(OnValueExpressionPropertyChanged)));

        /// <summary>
        /// Senders that are not a GWChart_Bar are ignored. If the template is not applied yet, no
        /// binding exists, and the binding made later in OnApplyTemplate reads Result when it is
        /// created.
        /// </summary>
        static void OnValueExpressionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWChart_Bar control = sender as GWChart_Bar;
            if (control != null)
            {
                GWControlStatic.BindingBrireraExpression(control,
                    control.ValueExpression, GWChart_Bar.ValueExpressionProperty);

                // This must run after BindingBrireraExpression, so that valueExpr gets whatever
                // ValueExpression holds once that call returns.
                control.valueExpr.Expression = control.ValueExpression;
                control.valueExpr.Evaluate();
            }
        }


        /// <summary>
        /// 柱状图报警表达式；在设备模版中支持%EquipNo%占位符
        /// </summary>
        [Description("柱状图报警表达式；在设备模版中支持%EquipNo%占位符")]
        [Category("AlarmCenter Properties")]
        public string AlarmExpression
        {
            get { return (string)GetValue(AlarmExpressionProperty); }
            set { SetValue(AlarmExpressionProperty, value); }
        }

        public static readonly DependencyProperty AlarmExpressionProperty =
                    DependencyProperty.Register("AlarmExpression", typeof(string), typeof(GWChart_Bar),
                    new PropertyMetadata(string.Empty,
                        new PropertyChangedCallback(OnAlarmExpressionPropertyChanged)));

        /// <summary>
        /// Follows the value-expression callback for the alarm evaluator: BindingBrireraExpression
        /// runs first, then almExpr takes the current AlarmExpression text and evaluates it. Its
        /// Result reaches IsAlarm through the binding made in BindAlarmExpression.
        /// </summary>
        private static void OnAlarmExpressionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWChart_Bar control = sender as GWChart_Bar;
            if (control != null)
            {
                GWControlStatic.BindingBrireraExpression(control,
                    control.AlarmExpression, GWChart_Bar.AlarmExpressionProperty);

                control.almExpr.Expression = control.AlarmExpression;
                control.almExpr.Evaluate();
            }
        }

        /// <summary>
        /// Defaults to false. Its CLR wrapper has only a getter, so the value normally arrives
        /// through the OneWay binding to almExpr.Result.
        /// </summary>
        public static readonly DependencyProperty IsAlarmProperty =
            DependencyProperty.Register("IsAlarm", typeof(bool), typeof(GWChart_Bar),
                new PropertyMetadata(false, new PropertyChangedCallback(OnIsAlarmChanged)));

        /// <summary>
        /// Foreground is assigned only here, so it changes only when IsAlarm flips. While IsAlarm
        /// keeps its default false, Foreground stays whatever the style or caller set. Example:
        /// Result going from false to true sets AlarmBrush, and going back to false sets
        /// NormalBrush.
        /// </summary>
        static void OnIsAlarmChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWChart_Bar control = sender as GWChart_Bar;
            if (control != null)
            {
                if (Convert.ToBoolean(arg.NewValue) == true)
                {
                    control.Foreground = control.AlarmBrush;
                }
                else
                {
                    control.Foreground = control.NormalBrush;
                }
            }
        }

        ///<summary> 
        /// 当报警表达式值为true时，需要改变的属性的值
        ///</summary> 
        public bool IsAlarm
        {
            get { return (bool)GetValue(IsAlarmProperty); }
        }


        /// <summary>
        /// Registered without metadata, so NormalBrush and AlarmBrush default to null, and an alarm
        /// change assigns null to Foreground unless the brush is set.
        /// </summary>
        public static readonly DependencyProperty NormalBrushProperty =
            DependencyProperty.Register("NormalBrush", typeof(Brush), typeof(GWChart_Bar));


        ///<summary> 
        /// 正常状态颜色画刷 
        ///</summary> 
        [Description("正常状态颜色画刷")]
        [Category("AlarmCenter Properties")]
        public Brush NormalBrush
        {
            get { return (Brush)GetValue(NormalBrushProperty); }
            set { SetValue(NormalBrushProperty, value); }
        }

        public static readonly DependencyProperty AlarmBrushProperty =
            DependencyProperty.Register("AlarmBrush", typeof(Brush), typeof(GWChart_Bar));

        ///<summary> 
        /// 报警状态颜色画刷 
        ///</summary> 
        [Category("AlarmCenter Properties")]
        [Description("报警状态颜色画刷")]
        public Brush AlarmBrush
        {
            get { return (Brush)GetValue(AlarmBrushProperty); }
            set { SetValue(AlarmBrushProperty, value); }
        }


        /// <summary>
        /// Defaults to null rather than to an empty string, unlike ValueExpression and
        /// AlarmExpression.
        /// </summary>
        public static readonly DependencyProperty HideExpressionProperty =
        DependencyProperty.Register("HideExpression", typeof(string), typeof(GWChart_Bar), new UIPropertyMetadata(null, OnHideExpressionPropertyChanged));

        /// <summary>
        /// e.NewValue and e.OldValue are compared as objects, that is by reference. HideExpr is not
        /// bound in OnApplyTemplate; it is passed to BindHideExpression on each change instead.
        /// </summary>
        static void OnHideExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWChart_Bar control = d as GWChart_Bar;
            if (control != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(control, control.HideExpression, GWChart_Bar.HideExpressionProperty);
                GWControlStatic.BindHideExpression(control, control.HideExpr);
            }
        }

        /// <summary>
        /// 该表达式计算值为true时，该控件隐藏；否则，该控件显示。在设备模板中支持%EquipNo%占位符；默认值为空
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("控件隐藏表达式；在设备模版中支持%EquipNo%占位符。")]
        public string HideExpression
        {
            get { return (string)GetValue(HideExpressionProperty); }
            set { SetValue(HideExpressionProperty, value); }
        }


        /// <summary>
        /// Each evaluator gets true outside the designer and false inside it. They are created here
        /// because the property callbacks and OnApplyTemplate dereference the fields without null
        /// checks.
        /// </summary>
        public GWChart_Bar()
        {
            valueExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            almExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            HideExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
        }

        /// <summary>
        /// Bindings are made here rather than in the constructor. A repeated template application
        /// replaces the earlier binding, so Value and IsAlarm each keep one binding.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            BindValueExpression();
            BindAlarmExpression();
        }


        private ExpressionEval valueExpr;
        /// <summary>
        /// Reads valueExpr.Result one way into ProgressBar.Value, so the converter's ConvertBack is
        /// never called.
        /// </summary>
        private void BindValueExpression()
        {
           Binding cBind = new Binding("Result");
           cBind.Source = valueExpr;
           cBind.Mode = BindingMode.OneWay;
           cBind.Converter = new BarValueDoubleConverter();

           this.SetBinding(ValueProperty, cBind);
        }

        private ExpressionEval almExpr;
        /// <summary>
        /// No converter is set, so a Result that is not a bool relies on WPF's default conversion
        /// to reach IsAlarm, and each change then runs OnIsAlarmChanged.
        /// </summary>
        private void BindAlarmExpression()
        {
            Binding cBind = new Binding("Result");
            cBind.Source = almExpr;
            cBind.Mode = BindingMode.OneWay;

            this.SetBinding(IsAlarmProperty, cBind);
        }


        private ExpressionEval HideExpr;
    }

    public class BarValueDoubleConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return Convert.ToDouble(value);
            }
            catch (SystemException)
            {
                return 0D;
            }
        }

        /// <summary>
        /// Reached only by bindings that write back; the single use above is OneWay.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
