/*
 * Draws a leak-detection rope or path on a canvas. The first Path child is recoloured by a state
 * expression, and a pulsing red ball is placed along it at the position given by a value
 * expression. Each expression string lives in a dependency property whose change callback
 * re-evaluates its ExpressionEval object. Bindings on Result then push the new value through
 * converters into Stroke, Visibility, Canvas.Left and Canvas.Top. Those bindings are built in the
 * Loaded handler after the Path is found and the ball created. GetAlarmPoint maps a value between
 * StartLength and EndLength to a point along the path polyline.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ICSharpCode.Core;

namespace AlarmCenter.PelleLia
{
    [System.ComponentModel.Category("AlarmCenter Properties")]
    [System.ComponentModel.Description("用于绘制漏水绳（定位、非定位）、路径等。")]
    public class GWLine : Canvas, IGWControl
    {
        /// <summary>
        /// The state expression's boolean Result, held by StateExpr, picks StrokeForTrue or
        /// StrokeForFalse for the path.
        /// </summary>
        public static readonly DependencyProperty StateExpressionProperty = DependencyProperty.Register("StateExpression", typeof(string), typeof(GWLine), new UIPropertyMetadata(null, new PropertyChangedCallback(OnStateExpressionPropertyChanged)));
        private ExpressionEvaluation.ExpressionEval StateExpr;

        /// <summary>
        /// The default brushes are green when the state is false and red when it is true. Both are
        /// read when the stroke binding is built in BindStateExpression, so a later change reaches
        /// the path only if that binding is built again.
        /// </summary>
        public static readonly DependencyProperty StrokeForFalseProperty = DependencyProperty.Register("StrokeForFalse", typeof(Brush), typeof(GWLine), new UIPropertyMetadata(new SolidColorBrush(Colors.LimeGreen)));
        public static readonly DependencyProperty StrokeForTrueProperty = DependencyProperty.Register("StrokeForTrue", typeof(Brush), typeof(GWLine), new UIPropertyMetadata(new SolidColorBrush(Colors.Red)));

        /// <summary>
        /// The value expression's numeric Result, held by ValueExpr, is the position along the
        /// rope. It drives the ball's visibility and placement.
        /// </summary>
        public static readonly DependencyProperty ValueExpressionProperty = DependencyProperty.Register("ValueExpression", typeof(string), typeof(GWLine), new UIPropertyMetadata(null, new PropertyChangedCallback(OnValueExpressionPropertyChanged)));
        /// <summary>
        /// StartLength and EndLength are the rope positions mapped onto the first and last path
        /// points. Values outside this range hide the ball.
        /// </summary>
        public static readonly DependencyProperty StartLengthProperty = DependencyProperty.Register("StartLength", typeof(float), typeof(GWLine), new UIPropertyMetadata(0f));
        public static readonly DependencyProperty EndLengthProperty = DependencyProperty.Register("EndLength", typeof(float), typeof(GWLine), new UIPropertyMetadata(0f));
        private ExpressionEvaluation.ExpressionEval ValueExpr;

        /// <summary>
        /// These three are assigned in the static constructor rather than inline. The inline static
        /// fields above are initialized before that constructor body runs.
        /// </summary>
        public static readonly DependencyProperty HideExpressionProperty;
        public static readonly DependencyProperty FlashExpressionProperty;
        public static readonly DependencyProperty IsFlashingProperty;

        /// <summary>
        /// Registers the flash and hide properties. IsFlashing gets a change callback so that each
        /// new value is forwarded to the shared flashing logic.
        /// </summary>
        static GWLine()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GWLine), new FrameworkPropertyMetadata(typeof(GWLine)));

            #region IsFlashing属性
            //IsFlash表达式
            FlashExpressionProperty = DependencyProperty.Register("FlashExpression", typeof(string), typeof(GWLine), new UIPropertyMetadata(null, new PropertyChangedCallback(OnFlashExpressionPropertyChanged)));

            //是否闪烁依赖属性
            IsFlashingProperty = DependencyProperty.Register("IsFlashing", typeof(bool), typeof(GWLine), new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsFlashingPropertyChanged)));
            #endregion

            #region 隐藏表达式属性
            HideExpressionProperty = DependencyProperty.Register("HideExpression", typeof(string), typeof(GWLine), new UIPropertyMetadata(null, new PropertyChangedCallback(OnHideExpressionPropertyChanged)));
            #endregion
        }

        /// <summary>
        /// Runs when StateExpression changes. It re-registers the expression with GWControlStatic,
        /// then feeds it into StateExpr and evaluates, so an existing stroke binding on Result
        /// picks up the new value without being rebuilt. Before Loaded no binding exists yet, and
        /// BindStateExpression evaluates again when it creates one.
        /// </summary>
        private static void OnStateExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //重新绑定刷新数据
            GWLine line = d as GWLine;
            if (line != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(line, line.StateExpression, GWLine.StateExpressionProperty);
                line.StateExpr.Expression = line.StateExpression;
                line.StateExpr.Evaluate();
            }
        }

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("状态表达式；在设备模版中支持%EquipNo%占位符。")]
        public string StateExpression { get { return (string)GetValue(StateExpressionProperty); } set { SetValue(StateExpressionProperty, value); } }

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("StateExpression为假的路径颜色画刷。")]
        public Brush StrokeForFalse { get { return (Brush)GetValue(StrokeForFalseProperty); } set { SetValue(StrokeForFalseProperty, value); } }

        [System.ComponentModel.Description("StateExpression为真的路径颜色画刷。")]
        [System.ComponentModel.Category("AlarmCenter Properties")]
        public Brush StrokeForTrue { get { return (Brush)GetValue(StrokeForTrueProperty); } set { SetValue(StrokeForTrueProperty, value); } }

        /// <summary>
        /// Follows the same sequence as the state callback, but for ValueExpr. An already-built
        /// ball binding moves the ball and shows or hides it from the new Result.
        /// </summary>
        private static void OnValueExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //重新绑定刷新数据
            GWLine line = d as GWLine;
            if (line != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(line, line.ValueExpression, GWLine.ValueExpressionProperty);
                line.ValueExpr.Expression = line.ValueExpression;
                line.ValueExpr.Evaluate();
            }
        }

        [System.ComponentModel.Description("数值表达式，用于关联一个数值，用于漏水绳定位；在设备模版中支持%EquipNo%占位符。")]
        [System.ComponentModel.Category("AlarmCenter Properties")]
        public string ValueExpression { get { return (string)GetValue(ValueExpressionProperty); } set { SetValue(ValueExpressionProperty, value); } }

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("漏水绳起始位置长度。")]
        public float StartLength { get { return (float)GetValue(StartLengthProperty); } set { SetValue(StartLengthProperty, value); } }

        [System.ComponentModel.Description("漏水绳结束位置长度。")]
        [System.ComponentModel.Category("AlarmCenter Properties")]
        public float EndLength { get { return (float)GetValue(EndLengthProperty); } set { SetValue(EndLengthProperty, value); } }

        #region 隐藏表达式属性

        #region Properties

        /// <summary>
        /// Registers the new hide expression, then hands HideExpr to GWControlStatic, which decides
        /// how the result hides the control.
        /// </summary>
        private static void OnHideExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWLine gwHide = d as GWLine;
            if (gwHide != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(gwHide, gwHide.HideExpression, GWLine.HideExpressionProperty);
                GWControlStatic.BindHideExpression(gwHide, gwHide.HideExpr);
            }
        }

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("控件是否隐藏表达式；在设备模版中支持%EquipNo%占位符。")]
        public string HideExpression { get { return (string)GetValue(HideExpressionProperty); } set { SetValue(HideExpressionProperty, value); } }

        #endregion

        #endregion
        #region 闪烁表达式属性

        #region Properties

        /// <summary>
        /// Registers the new flash expression, then binds FlashExpr through GWControlStatic,
        /// passing IsFlashingProperty as the target it is given.
        /// </summary>
        private static void OnFlashExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWLine gwFlash = d as GWLine;
            if (gwFlash != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(gwFlash, gwFlash.FlashExpression, GWLine.FlashExpressionProperty);
                GWControlStatic.BindFlashExpression(gwFlash, gwFlash.FlashExpr, gwFlash.FlashExpression, GWLine.IsFlashingProperty);
            }
        }

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("控件是否闪烁表达式；在设备模版中支持%EquipNo%占位符。")]
        public string FlashExpression { get { return (string)GetValue(FlashExpressionProperty); } set { SetValue(FlashExpressionProperty, value); } }

        #endregion

        #region 其它方法

        /// <summary>
        /// Forwards each new IsFlashing value to GWControlStatic. The cast to bool relies on the
        /// property being registered as bool.
        /// </summary>
        private static void OnIsFlashingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWControlStatic.OnIsFlashingPropertyChanged(d as UIElement, (bool)e.NewValue);            
        }
        #endregion
        #endregion

        #region IsFlashing属性
        private ExpressionEvaluation.ExpressionEval FlashExpr;
        #region Properties

        [System.ComponentModel.Category("AlarmCenter Properties")]
        [System.ComponentModel.Description("是否正在闪烁")]
        public bool IsFlashing { get { return (bool)GetValue(IsFlashingProperty); } private set { SetValue(IsFlashingProperty, value); } }
        #endregion
        #endregion

        #region 隐藏表达式属性
        private ExpressionEvaluation.ExpressionEval HideExpr;
        #endregion

        /// <summary>
        /// p is the first Path child found on Loaded, or null if there is none; ball is the 15x15
        /// marker created then. Both are public because the ball converters read p's geometry and
        /// Canvas offsets.
        /// </summary>
        public Path p;
        public Ellipse ball;

        /// <summary>
        /// Each evaluator is created with a flag that is false in the designer, so expressions are
        /// not run at design time. Setup that needs the child Path waits for Loaded.
        /// </summary>
        public GWLine()
        {
            HideExpr = new ExpressionEvaluation.ExpressionEval(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this));

            //初始化 IsFlash 提示表达式求值对象
            FlashExpr = new ExpressionEvaluation.ExpressionEval(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this));

            StateExpr = new ExpressionEvaluation.ExpressionEval(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this));
            ValueExpr = new ExpressionEvaluation.ExpressionEval(!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this));

            this.Loaded += new RoutedEventHandler(GWLine_Loaded);
        }

        /// <summary>
        /// Guards the Loaded handler, which can be raised again when the element is re-attached to
        /// the tree. Without this flag, the path lookup and bindings below would be repeated.
        /// </summary>
        private bool bLoaded = false;
        void GWLine_Loaded(object sender, RoutedEventArgs e)
        {
            if (!bLoaded)
            {
                bLoaded = true;
                try
                {
                    // Takes the first Path child. Stretch.None keeps the geometry in its own
                    // coordinates, which the ball converters assume when they add the path's
                    // Canvas offsets.
                    foreach (UIElement child in this.Children)
                    {
                        p = child as Path;
                        if (p != null)
                        {
                            p.Stretch = Stretch.None;
                            break;
                        }
                    }

                    if (ball == null)
                    {
                        // The ball is 15 units wide and high, and the converters subtract 7.5
                        // (half of that) to centre it on the alarm point. It starts hidden until
                        // BallVisibleConverter reports a value in range.
                        ball = new Ellipse();
                        ball.Width = 15;
                        ball.Height = 15;
                        ball.Stroke = Brushes.Red;

                        RadialGradientBrush rgBrush = new RadialGradientBrush(Colors.White, Colors.Red);
                        rgBrush.GradientOrigin = new Point(0.2, 0.2);
                        ball.Fill = rgBrush;

                        this.Children.Add(ball);

                        ball.Visibility = Visibility.Hidden;
                        BallStartAnimation();
                    }
                }
                catch(Exception ex)
                {
                    // Any setup failure is shown in a message box rather than propagated out of
                    // the Loaded event.
                    System.Windows.MessageBox.Show(ex.ToString());
                }

                if (p != null)
                {
                    // The path data is taken as text, its first character dropped and the rest
                    // split on spaces and 'L'. For "M0,0L30,40" this gives "0,0" and "30,40". Each
                    // token that fails to parse adds an empty red TextBlock to the canvas.
                    string data = p.Data.ToString().Remove(0, 1);
                    string[] split = data.Split(new char[] { ' ', 'L' });

                    PointCollection pc = new PointCollection();
                    for (int i = 0; i < split.Length; i++)
                    {
                        try
                        {
                            double x = System.Convert.ToDouble(split[i].Split(new char[] { ',' })[0]);

                            Point pnt = new Point(x,System.Convert.ToDouble(split[i].Split(new char[] { ',' })[1]));
                            pc.Add(pnt);
                        }
                        catch (Exception)
                        {
                            TextBlock tb = new TextBlock();
                            tb.Foreground = new SolidColorBrush(Colors.Red);
                            this.Children.Add(tb);
                        }
                    }

                    // Bindings are made only when a Path exists, since the stroke binding targets
                    // p and the ball converters read its geometry.
                    BindStateExpression();
                    BindValueExpression();
                }
            }
        }

        /// <summary>
        /// Pulses the ball: ScaleX and ScaleY each animate from 1 to 2 over 500 ms, reverse, and
        /// repeat forever, so one full pulse takes one second. The frame rate comes from the theme
        /// setting.
        /// </summary>
        private void BallStartAnimation()
        {
            ScaleTransform st = new ScaleTransform();
            ball.RenderTransform = st;

            DoubleAnimation da = new DoubleAnimation();
            DoubleAnimation da1 = new DoubleAnimation();

            Timeline.SetDesiredFrameRate(da, AlarmCenter.Core.AlarmCenterTheme.DesiredFrameRate);
            Timeline.SetDesiredFrameRate(da1, AlarmCenter.Core.AlarmCenterTheme.DesiredFrameRate);
            
            da.To = 2;
            da1.To = 2;

            da.AutoReverse = true;
            da.RepeatBehavior = RepeatBehavior.Forever;

            da1.AutoReverse = true;
            da1.RepeatBehavior = RepeatBehavior.Forever;

            Duration d = new Duration(TimeSpan.FromMilliseconds(500));
            da.Duration = d;
            da1.Duration = d;

            st.BeginAnimation(ScaleTransform.ScaleXProperty, da);
            st.BeginAnimation(ScaleTransform.ScaleYProperty, da1);
        }

        private void BindStateExpression()
        {
            // When StateExpression is null, no binding is made and the path keeps whatever Stroke
            // it was given. The brush pair is passed in the order true, false that StrokeConverter
            // expects.
            if (StateExpression == null) { return; }

            StateExpr.Expression = this.StateExpression;
            StateExpr.Evaluate();

            Binding bd = new Binding("Result");
            bd.Source = StateExpr;
            bd.ConverterParameter = new object[] { this.StrokeForTrue, this.StrokeForFalse };
            bd.Converter = new StrokeConverter();
            this.p.SetBinding(Shape.StrokeProperty, bd);
        }

        private void BindValueExpression()
        {
            if (ValueExpression == null) { return; }

            ValueExpr.Expression = this.ValueExpression;
            ValueExpr.Evaluate();

            // The three bindings share ValueExpr.Result and pass this control as the parameter, so
            // the converters can read StartLength, EndLength and p. Each Result change runs
            // GetAlarmPoint twice, once for Left and once for Top.
            Binding bd = new Binding("Result");
            bd.Source = ValueExpr;
            bd.ConverterParameter = this;
            bd.Converter = new BallVisibleConverter();
            this.ball.SetBinding(VisibilityProperty, bd);

            Binding bd1 = new Binding("Result");
            bd1.Source = ValueExpr;
            bd1.ConverterParameter = this;
            bd1.Converter = new BallLeftConverter();
            this.ball.SetBinding(Canvas.LeftProperty, bd1);

            Binding bd2 = new Binding("Result");
            bd2.Source = ValueExpr;
            bd2.ConverterParameter = this;
            bd2.Converter = new BallTopConverter();
            this.ball.SetBinding(Canvas.TopProperty, bd2);
        }

        /// <summary>
        /// Maps AlarmValue linearly onto the length of the polyline in data and writes that point
        /// to AlarmPoint. Example: points (0,0), (30,40), (30,100) with range 0 to 220 and value
        /// 55. The segment lengths 50 and 60 give a total of 110, so the distance is 55/220*110 =
        /// 27.5. That lies in the first segment, giving 27.5/50 of the way along it, (16.5, 22).
        /// </summary>
        public bool GetAlarmPoint(string data, double StartValue, double EndValue, double AlarmValue, ref Point AlarmPoint)
        {
            // Returns false for a value outside StartValue to EndValue (both ends included) or for
            // empty data.
            if (AlarmValue < StartValue || AlarmValue > EndValue || data == "") return false;

            data = data.Remove(0, 1);
            string[] split = data.Split(new char[] { ' ', 'L' });

            PointCollection pc = new PointCollection();
            for (int i = 0; i < split.Length; i++)
            {
                try
                {
                    double x = System.Convert.ToDouble(split[i].Split(new char[] { ',' })[0]);
                    Point pnt = new Point(x, System.Convert.ToDouble(split[i].Split(new char[] { ',' })[1]));
                    pc.Add(pnt);
                }
                catch (Exception)
                {
                    // A token that fails to parse is logged and skipped, and the remaining points
                    // still form the polyline.
                    AlarmCenter.DataCenter.MessageService.AddMessage(AlarmCenter.DataCenter.MessageLevel.运行错误信息, "Leak Rope is error!", 0, false);
                }
                
            }
            if (pc.Count == 0) return false;

            // The start value returns the first point directly. This also avoids dividing by a
            // zero range when StartValue equals EndValue.
            if (AlarmValue == StartValue)
            {
                AlarmPoint = pc[0];
                return true;
            }

            double dbLength = 0;

            // dbs holds the cumulative length up to each point: dbs[0] is 0 and the last entry is
            // the total length.
            double[] dbs = new double[pc.Count];
            for (int i = 0; i < pc.Count - 1; i++)
            {
                dbs[i] = dbLength;
                dbLength = dbLength + System.Math.Sqrt(System.Math.Abs(pc[i + 1].X - pc[i].X) * System.Math.Abs(pc[i + 1].X - pc[i].X) + System.Math.Abs(pc[i + 1].Y - pc[i].Y) * System.Math.Abs(pc[i + 1].Y - pc[i].Y));
            }
            dbs[pc.Count - 1] = dbLength;

            double dbRange = EndValue - StartValue;
            double dbDistance = ((AlarmValue - StartValue) / dbRange) * dbLength;

            for (int i = 0; i < dbs.Length - 1; i++)
            {
                // The lower bound is exclusive, so a zero-length segment (two equal points) never
                // matches and its zero-length vector is never divided by. A value equal to
                // EndValue gives the full length and lands on the last point.
                if (dbDistance > dbs[i] && dbDistance <= dbs[i + 1])
                {
                    if (dbDistance == dbs[i + 1])
                    {
                        AlarmPoint = pc[i + 1];
                    }
                    else
                    {
                        // Moves from pc[i] toward pc[i+1] by the remaining distance, scaling the
                        // segment vector by temp over its length.
                        double temp = dbDistance - dbs[i];
                        Vector v = new Vector(pc[i + 1].X, pc[i + 1].Y) - new Vector(pc[i].X, pc[i].Y);
                        v = Vector.Multiply(temp / v.Length, v);
                        AlarmPoint = Vector.Add(v, pc[i]);
                    }
                    return true;
                }
            }

            // Reached when only one point parsed, or when all points coincide so the total length
            // is zero.
            return false;
        }
    }
}
