/*
 * Draws a rectangle whose stroke and fill switch between two brushes according to a boolean state
 * expression. It also holds the converters that turn evaluated results into brushes, visibility
 * and coordinates for this rectangle and for GWLine. The rectangle comes from the control
 * template: OnApplyTemplate looks up the part and binds its Stroke and Fill to the Result of the
 * StateExpr evaluator. Changing StateExpression later re-evaluates that same evaluator, so the
 * existing bindings update. The converters are one-way and return null when the parameter is not
 * of the expected type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AlarmCenter.PelleLia
{
    [System.ComponentModel.Description("用于绘制矩形图形。")]
    [System.ComponentModel.Category("AlarmCenter Properties")]
    public class GWRectangle : GWControlBase
    {
        /// <summary>
        /// The stroke brushes default to null, so without them the bound stroke is null. The fill
        /// brushes default to green for false and red for true.
        /// </summary>
        public static readonly DependencyProperty StrokeForFalseProperty = DependencyProperty.Register("StrokeForFalse", typeof(Brush), typeof(GWRectangle), new UIPropertyMetadata(null));
        public static readonly DependencyProperty StrokeForTrueProperty = DependencyProperty.Register("StrokeForTrue", typeof(Brush), typeof(GWRectangle), new UIPropertyMetadata(null));

        public static readonly DependencyProperty FillForFalseProperty = DependencyProperty.Register("FillForFalse", typeof(Brush), typeof(GWRectangle), new UIPropertyMetadata(new SolidColorBrush(Colors.LimeGreen)));
        public static readonly DependencyProperty FillForTrueProperty = DependencyProperty.Register("FillForTrue", typeof(Brush), typeof(GWRectangle), new UIPropertyMetadata(new SolidColorBrush(Colors.Red)));

        /// <summary>
        /// RadiusX, RadiusY and StrokeThickness have no change callback here, and this class does
        /// not set them on myRect.
        /// </summary>
        public static readonly DependencyProperty RadiusXProperty = DependencyProperty.Register("RadiusX", typeof(double), typeof(GWRectangle), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty RadiusYProperty = DependencyProperty.Register("RadiusY", typeof(double), typeof(GWRectangle), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(GWRectangle), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty StateExpressionProperty = DependencyProperty.Register("StateExpression", typeof(string), typeof(GWRectangle), new UIPropertyMetadata(null, new PropertyChangedCallback(OnStateExpressionPropertyChanged)));

        static GWRectangle()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GWRectangle), new FrameworkPropertyMetadata(typeof(GWRectangle)));
        }

        /// <summary>
        /// Re-registers the expression with GWControlStatic and re-evaluates StateExpr. Bindings
        /// built in OnApplyTemplate follow Result, so the rectangle recolours without rebinding.
        /// Before the template is applied, only the evaluator is updated.
        /// </summary>
        private static void OnStateExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //重新绑定刷新数据
            GWRectangle rectangle = d as GWRectangle;
            if (rectangle != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(rectangle, rectangle.StateExpression, GWRectangle.StateExpressionProperty);
                rectangle.StateExpr.Expression = rectangle.StateExpression;
                rectangle.StateExpr.Evaluate();
            }
        }

        public GWRectangle()
        {
            //是否能执行表达式；设计器模式下不能
            StateExpr = new ExpressionEvaluation.ExpressionEval(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this));
        }

        /// <summary>
        /// 获取模板控件
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // When StateExpression is set, the template part named rctg must be a Rectangle,
            // because BindStateExpression binds to myRect without checking it. Each time the
            // template is applied, the bindings are made again on the part found.
            this.myRect = this.GetTemplateChild("rctg") as Rectangle;

            BindStateExpression();
        }

        private void BindStateExpression()
        {
            // A blank or whitespace-only expression leaves the rectangle's own Stroke and Fill
            // untouched. The true and false brushes are captured now as converter parameters, so
            // later changes to them take effect only when this method runs again.
            if (string.IsNullOrWhiteSpace(this.StateExpression)) { return; }

            StateExpr.Expression = this.StateExpression;
            StateExpr.Evaluate();

            // Stroke and Fill share one evaluator but use separate bindings, each with its own
            // brush pair in the order true, false.
            Binding bd = new Binding("Result");
            bd.Source = StateExpr;
            bd.ConverterParameter = new object[] { this.StrokeForTrue, this.StrokeForFalse };
            bd.Converter = new StrokeConverter();
            this.myRect.SetBinding(Shape.StrokeProperty, bd);

            Binding bd1 = new Binding("Result");
            bd1.Source = StateExpr;
            bd1.ConverterParameter = new object[] { this.FillForTrue, this.FillForFalse };
            bd1.Converter = new FillConverter();
            this.myRect.SetBinding(Shape.FillProperty, bd1);
        }

        #region Properties

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("StateExpression为假的边框颜色画刷。")]
        public Brush StrokeForFalse { get { return (Brush)GetValue(StrokeForFalseProperty); } set { SetValue(StrokeForFalseProperty, value); } }

        [System.ComponentModel.Description("StateExpression为真的边框颜色画刷。")]
        [System.ComponentModel.Category("AlarmCenter Properties")]
        public Brush StrokeForTrue { get { return (Brush)GetValue(StrokeForTrueProperty); } set { SetValue(StrokeForTrueProperty, value); } }

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("StateExpression为假的填充颜色画刷。")]
        public Brush FillForFalse { get { return (Brush)GetValue(FillForFalseProperty); } set { SetValue(FillForFalseProperty, value); } }

        [System.ComponentModel.Description("StateExpression为真的填充颜色画刷。")]
        [System.ComponentModel.Category("AlarmCenter Properties")]
        public Brush FillForTrue { get { return (Brush)GetValue(FillForTrueProperty); } set { SetValue(FillForTrueProperty, value); } }

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("圆角横向半径X")]
        public double RadiusX { get { return (double)GetValue(RadiusXProperty); } set { SetValue(RadiusXProperty, value); } }

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("圆角纵向半径Y")]
        public double RadiusY { get { return (double)GetValue(RadiusYProperty); } set { SetValue(RadiusYProperty, value); } }

        [System.ComponentModel.Description("边框线条宽度。")]
        [System.ComponentModel.Category("AlarmCenter Properties")]
        public double StrokeThickness { get { return (double)GetValue(StrokeThicknessProperty); } set { SetValue(StrokeThicknessProperty, value); } }

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("状态表达式；在设备模版中支持%EquipNo%占位符。")]
        public string StateExpression { get { return (string)GetValue(StateExpressionProperty); } set { SetValue(StateExpressionProperty, value); } }

        #endregion

        /// <summary>
        /// StateExpr is created in the constructor and reused for every expression. myRect is the
        /// template rectangle, null until OnApplyTemplate finds it.
        /// </summary>
        private ExpressionEvaluation.ExpressionEval StateExpr;
        private bool hasBinded = false;
        public Rectangle myRect;
    }

    /// <summary>
    /// Chooses between two brushes from a boolean-like Result: parameter[0] for true and
    /// parameter[1] for false.
    /// </summary>
    public class StrokeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToBoolean turns null into false and any nonzero number into true, and
            // accepts the strings "True" and "False". Other strings throw a FormatException.
            bool bResult = System.Convert.ToBoolean(value);

            object[] parms = parameter as object[];
            if (parms != null)
            {
                Brush brushTrue = parms[0] as Brush;
                Brush brushFalse = parms[1] as Brush;

                if (bResult)
                {
                    return brushTrue;
                }
                else
                {
                    return brushFalse;
                }
            }
            // A parameter that is not an object array yields null, which clears the target brush.
            return null;
        }

        /// <summary>
        /// Bindings built in this document are one-way, so writing back is refused.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Follows the same rule as StrokeConverter but is used for Fill bindings, where the parameter
    /// array holds the fill pair.
    /// </summary>
    public class FillConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool bResult = System.Convert.ToBoolean(value);

            object[] parms = parameter as object[];
            if (parms != null)
            {
                Brush brushTrue = parms[0] as Brush;
                Brush brushFalse = parms[1] as Brush;

                if (bResult)
                {
                    return brushTrue;
                }
                else
                {
                    return brushFalse;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows the ball only when the value lies between StartLength and EndLength, with both ends
    /// included. For a range of 0 to 100, a value of 100 is visible and 120 is hidden.
    /// </summary>
    public class BallVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                float fDistance = System.Convert.ToSingle(value);

                GWLine gw = parameter as GWLine;
                if (gw != null)
                {
                    //不在范围内
                    if (fDistance < gw.StartLength || fDistance > gw.EndLength)
                    {
                        return Visibility.Hidden;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
            }
            catch (Exception)
            { }

            // A value that cannot become a float, or a parameter that is not a GWLine, falls
            // through to null.
            return null;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Computes the ball's Canvas.Left as the alarm point's X plus the path's own Canvas.Left,
    /// minus 7.5 to centre the 15-wide ball. Example: an X of 16.5 and a path Left of 10 give 19.
    /// </summary>
    public class BallLeftConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                float fDistance = System.Convert.ToSingle(value);

                GWLine gw = parameter as GWLine;
                if (gw != null)
                {
                    Point p = new System.Windows.Point();
                    // Re-parses the path data on every call. An out-of-range value makes
                    // GetAlarmPoint return false, and a null p throws into the catch; either way
                    // the result is null.
                    if (gw.GetAlarmPoint(gw.p.Data.ToString(), gw.StartLength, gw.EndLength, fDistance, ref p))
                    {
                        // An unset Canvas.Left is NaN, so it counts as 0.
                        double dbl = (double)gw.p.GetValue(Canvas.LeftProperty);
                        double left = p.X + (double.IsNaN(dbl) ? 0 : dbl) - 7.5;
                        return left;
                    }
                }
            }
            catch (Exception)
            { }

            return null;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Mirrors BallLeftConverter on the Y axis using the path's Canvas.Top. Both use the same 7.5
    /// offset, so the ball stays centred on the point.
    /// </summary>
    public class BallTopConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                float fDistance = System.Convert.ToSingle(value);

                GWLine gw = parameter as GWLine;
                if (gw != null)
                {
                    Point p = new System.Windows.Point();
                    if (gw.GetAlarmPoint(gw.p.Data.ToString(), gw.StartLength, gw.EndLength, fDistance, ref p))
                    {
                        // An unset Canvas.Top is NaN and counts as 0, as on the X axis.
                        double dbl = (double)gw.p.GetValue(Canvas.TopProperty);
                        double top = p.Y + (double.IsNaN(dbl) ? 0 : dbl) - 7.5;
                        return top;
                    }
                }
            }
            catch (Exception)
            { }

            return null;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
