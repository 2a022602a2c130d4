/*
 * Defines a templated WPF ellipse control whose outline and fill can follow the result of a state
 * expression. Setting StateExpression passes the text to GWControlStatic.BindingBrireraExpression,
 * then loads it into the control's own ExpressionEval and evaluates it. When the template is
 * applied, the part named "eps" is looked up. If a state expression is set, that part's Stroke and
 * Fill are bound to the evaluator's Result through StrokeConverter and FillConverter, each given a
 * true/false brush pair. If there is no state expression, the part's Fill is bound to the
 * control's own Fill property instead.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;



namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// 椭圆图元
    /// </summary>
    [Category("AlarmCenter Properties")]
    [Description("用于绘制椭圆或圆形。")]
    public class GWEllipse : GWControlBase
    {
        public static double scaleW = 0.625;
        public static double scaleH = 0.468;
        //StateExpression属性
        public static readonly DependencyProperty StateExpressionProperty =
            DependencyProperty.Register("StateExpression",
            typeof(string), typeof(GWEllipse), new UIPropertyMetadata(null, new PropertyChangedCallback(OnStateExpressionPropertyChanged)));

        //FillForFalse属性
        public static readonly DependencyProperty FillForFalseProperty =
            DependencyProperty.Register("FillForFalse",
            typeof(Brush), typeof(GWEllipse), new UIPropertyMetadata(new SolidColorBrush(Colors.LimeGreen)));

        //FillForTrue属性
        public static readonly DependencyProperty FillForTrueProperty =
            DependencyProperty.Register("FillForTrue",
            typeof(Brush), typeof(GWEllipse), new UIPropertyMetadata(new SolidColorBrush(Colors.Red)));

        //FillForNull属性
        public static readonly DependencyProperty FillForNullProperty =
            DependencyProperty.Register("FillForNull",
            typeof(Brush), typeof(GWEllipse), new UIPropertyMetadata(new SolidColorBrush(Colors.Gray)));

        //Fill属性
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill",
                typeof(Brush), typeof(GWEllipse), new UIPropertyMetadata(new SolidColorBrush(Colors.LimeGreen)));
        //IsCrystal属性
        public static readonly DependencyProperty IsCrystalProperty =
            DependencyProperty.Register("IsCrystal",
                typeof(bool), typeof(GWEllipse), new UIPropertyMetadata(true));
        //StrokeForFalse属性
        public static readonly DependencyProperty StrokeForFalseProperty =
            DependencyProperty.Register("StrokeForFalse",
                typeof(Brush), typeof(GWEllipse), new UIPropertyMetadata((PropertyChangedCallback)null));
        //StrokeForTrue属性
        public static readonly DependencyProperty StrokeForTrueProperty =
            DependencyProperty.Register("StrokeForTrue",
                typeof(Brush), typeof(GWEllipse), new UIPropertyMetadata((PropertyChangedCallback)null));
        //StrokeThickness属性
        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness",
                typeof(double), typeof(GWEllipse), new UIPropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Points DefaultStyleKey at GWEllipse, so WPF applies the theme style keyed by this type.
        /// That style's template supplies the "eps" part that OnApplyTemplate reads.
        /// </summary>
        static GWEllipse()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GWEllipse), new FrameworkPropertyMetadata(typeof(GWEllipse)));
        }

        #region 和状态表达式绑定属性
        /// <summary>
        /// Runs on each StateExpression change, including the first assignment from XAML; the old
        /// and new values are compared by reference. BindingBrireraExpression is called first.
        /// StateExpr then receives the property value as read after that call and is evaluated, so
        /// its Result matches the current text.
        /// </summary>
        private static void OnStateExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWEllipse ctrl = d as GWEllipse;
            if (ctrl != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(ctrl, ctrl.StateExpression, StateExpressionProperty);
                ctrl.StateExpr.Expression = ctrl.StateExpression;
                ctrl.StateExpr.Evaluate();
            }
        }


        /// <summary>
        /// Null is the default, and it is the only value that selects the plain Fill binding in
        /// BindStateExpression. An empty string still takes the expression path.
        /// </summary>
        [Description("状态表达式；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter Properties")]
        public string StateExpression
        {
            get { return (string)GetValue(StateExpressionProperty); }
            set { SetValue(StateExpressionProperty, value); }
        }

        [Description("StateExpression为假的填充颜色画刷。"), Category("AlarmCenter Properties")]
        public Brush FillForFalse
        {
            get { return (Brush)GetValue(FillForFalseProperty); }
            set { SetValue(FillForFalseProperty, value); }
        }

        [Description("StateExpression为真的填充颜色画刷。"), Category("AlarmCenter Properties")]
        public Brush FillForTrue
        {
            get { return (Brush)GetValue(FillForTrueProperty); }
            set { SetValue(FillForTrueProperty, value); }
        }

        [Description("该属性无效。"), Category("AlarmCenter Properties")]
        public Brush FillForNull
        {
            get { return (Brush)GetValue(FillForNullProperty); }
            set { SetValue(FillForNullProperty, value); }
        }

        /// <summary>
        /// Reaches the ellipse only when StateExpression is null at template time. Its LimeGreen
        /// default matches FillForFalse.
        /// </summary>
        [Description("表达式为空时，任意设置画刷颜色。"), Category("AlarmCenter Properties")]
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        [Description("是否添加水晶效果。"), Category("AlarmCenter Properties")]
        public bool IsCrystal
        {
            get { return (bool)GetValue(IsCrystalProperty); }
            set { SetValue(IsCrystalProperty, value); }
        }

        /// <summary>
        /// Has no default brush, so it is null until set. BindStateExpression hands whatever brush
        /// is current at template time to StrokeConverter.
        /// </summary>
        [Description("StateExpression为假的边框颜色画刷。"), Category("AlarmCenter Properties")]
        public Brush StrokeForFalse
        {
            get { return (Brush)GetValue(StrokeForFalseProperty); }
            set { SetValue(StrokeForFalseProperty, value); }
        }

        [Description("StateExpression为真的边框颜色画刷。"), Category("AlarmCenter Properties")]
        public Brush StrokeForTrue
        {
            get { return (Brush)GetValue(StrokeForTrueProperty); }
            set { SetValue(StrokeForTrueProperty, value); }
        }

        /// <summary>
        /// Registered without a default value, so it reads 0.0 until set.
        /// </summary>
        [Description("边框线条宽度。"), Category("AlarmCenter Properties")]
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        #endregion




        /// <summary>
        /// Created in the constructor, so it already exists when XAML property assignments trigger
        /// OnStateExpressionPropertyChanged.
        /// </summary>
        private ExpressionEvaluation.ExpressionEval StateExpr;   //用于解析StateExpression
        /// <summary>
        /// Set from the template part "eps" in OnApplyTemplate. It is null before the template is
        /// applied, or when the template has no Ellipse with that name.
        /// </summary>
        public Ellipse myEllipse;

        public GWEllipse()
            : base()
        {
            // The flag passed to the evaluator is true at run time and false in the designer, as
            // DesignerProperties reports for this control.
            StateExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
        }

        /// <summary>
        /// Only after the template is applied does the Ellipse part exist, so the bindings onto it
        /// are made here and not in the constructor or the property callback.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            myEllipse = this.GetTemplateChild("eps") as Ellipse;

            BindStateExpression();
        }


        /// <summary>
        /// Chooses one of two wirings each time the template is applied. With an expression, Stroke
        /// and Fill each bind to StateExpr.Result. Each ConverterParameter array holds the brushes
        /// set at this moment, in true, false order. Brushes assigned later reach the ellipse only
        /// if the template is applied again.
        /// </summary>
        private void BindStateExpression()
        {
            if (StateExpression != null)
            {
                // A separate Binding object is built for each target because stroke and fill use
                // different converters and parameters.
                Binding binding = new Binding("Result");
                binding.Source = StateExpr;
                binding.ConverterParameter = new object[] { StrokeForTrue, StrokeForFalse };
                binding.Converter = new StrokeConverter();
                myEllipse.SetBinding(Shape.StrokeProperty, binding);


                binding = new Binding("Result");
                binding.Source = StateExpr;
                binding.ConverterParameter = new object[] { FillForTrue, FillForFalse };
                binding.Converter = new FillConverter();
                myEllipse.SetBinding(Shape.FillProperty, binding);
            }
            else
            {
                // Because the source is this control's Fill, later changes to Fill reach the
                // ellipse directly.
                Binding binding = new Binding("Fill");
                binding.Source = this;
                myEllipse.SetBinding(Shape.FillProperty, binding);
            }
        }
    }
}
