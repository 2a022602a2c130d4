/*
 * Defines a Canvas that animates its Path children as flowing lines by shifting each path's
 * StrokeDashOffset on a timer. On the first Loaded it collects the direct Path children and sets
 * their Stretch to None. If at least one path is found, their Stroke is bound to the state
 * expression's result, and IsStopFlow and GWFlowDirection are bound to the results of their own
 * expressions. IsStopFlow decides whether the System.Timers.Timer runs. Each Elapsed tick posts a
 * dispatcher action that moves every path's offset by FlowSpanLength, with the sign chosen by
 * GWFlowDirection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Windows.Threading;
using AlarmCenter.DataCenter;







namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// 流动线条控件，用于绘制流动线条、路径。
    /// </summary>
    [Category("AlarmCenter Properties")]
    [Description("用于绘制流动线条、路径等。")]
    public class GWFlowLine : Canvas, IGWControl
    {
        //StateExpression属性
        public static readonly DependencyProperty StateExpressionProperty =
            DependencyProperty.Register("StateExpression",
            typeof(string), typeof(GWFlowLine), new UIPropertyMetadata(null, new PropertyChangedCallback(OnStateExpressionPropertyChanged)));

        //StrokeForFalse属性
        public static readonly DependencyProperty StrokeForFalseProperty =
            DependencyProperty.Register("StrokeForFalse",
            typeof(Brush), typeof(GWFlowLine), new UIPropertyMetadata(new SolidColorBrush(Colors.LimeGreen)));

        //StrokeForTrue属性
        public static readonly DependencyProperty StrokeForTrueProperty =
            DependencyProperty.Register("StrokeForTrue",
            typeof(Brush), typeof(GWFlowLine), new UIPropertyMetadata(new SolidColorBrush(Colors.Red)));

        //HideExpression属性
        public static readonly DependencyProperty HideExpressionProperty =
            DependencyProperty.Register("HideExpression",
            typeof(string), typeof(GWFlowLine), new UIPropertyMetadata(null, new PropertyChangedCallback(OnHideExpressionPropertyChanged)));

        //流动速度，每一tick流动的像素数
        public static readonly DependencyProperty FlowSpanLengthProperty =
            DependencyProperty.Register("FlowSpanLength",
            typeof(float), typeof(GWFlowLine), new UIPropertyMetadata(1f));

        //闪烁时间，单位为毫秒
        public static readonly DependencyProperty FlashTimeProperty =
            DependencyProperty.Register("FlashTime",
            typeof(int), typeof(GWFlowLine), new UIPropertyMetadata(500, new PropertyChangedCallback(OnFlashTimePropertyChanged)));

        //StopFlow表达式属性
        public static readonly DependencyProperty StopFlowExpressionProperty =
            DependencyProperty.Register("StopFlowExpression",
            typeof(string), typeof(GWFlowLine), new UIPropertyMetadata(null, new PropertyChangedCallback(OnStopFlowExpressionChanged)));

        //是否停止流动属性
        public static readonly DependencyProperty IsStopFlowProperty =
            DependencyProperty.Register("IsStopFlow",
            typeof(bool), typeof(GWFlowLine), new UIPropertyMetadata(true, new PropertyChangedCallback(OnIsStopFlowPropertyChanged)));

        //GWFlowDirection表达式属性
        public static readonly DependencyProperty GWFlowDirectionExpressionProperty =
            DependencyProperty.Register("GWFlowDirectionExpression",
            typeof(string), typeof(GWFlowLine), new UIPropertyMetadata(null, new PropertyChangedCallback(OnGWFlowDirectionExpressionPropertyChanged)));

        //GWFlowDirection属性
        public static readonly DependencyProperty GWFlowDirectionProperty =
            DependencyProperty.Register("GWFlowDirection",
            typeof(bool), typeof(GWFlowLine), new UIPropertyMetadata(true));


        



        /// <summary>
        /// Ties DefaultStyleKey to this type so that a theme style keyed by GWFlowLine applies to
        /// it.
        /// </summary>
        static GWFlowLine()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GWFlowLine), new FrameworkPropertyMetadata(typeof(GWFlowLine)));
        }

        #region 和状态表达式绑定属性
        /// <summary>
        /// Re-points StateExpr at the new text and evaluates it. The paths' Stroke bindings, made
        /// once in BindStateExpression, already use this same StateExpr as their source, so nothing
        /// is rebound here.
        /// </summary>
        private static void OnStateExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWFlowLine ctrl = d as GWFlowLine;
            if (ctrl != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(ctrl, ctrl.StateExpression, StateExpressionProperty);
                ctrl.StateExpr.Expression = ctrl.StateExpression;
                ctrl.StateExpr.Evaluate();
            }
        }

        /// <summary>
        /// When this is null, BindStateExpression skips every Stroke binding, and the paths keep
        /// whatever Stroke their own markup gives them.
        /// </summary>
        [Description("状态表达式；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter Properties")]
        public string StateExpression
        {
            get { return (string)GetValue(StateExpressionProperty); }
            set { SetValue(StateExpressionProperty, value); }
        }

        /// <summary>
        /// Read once, when the Stroke bindings are built on the first load; the brush current then
        /// is placed in the converter parameter array.
        /// </summary>
        [Description("StateExpression为假的路径颜色画刷。"), Category("AlarmCenter Properties")]
        public Brush StrokeForFalse
        {
            get { return (Brush)GetValue(StrokeForFalseProperty); }
            set { SetValue(StrokeForFalseProperty, value); }
        }

        [Description("StateExpression为真的路径颜色画刷。"), Category("AlarmCenter Properties")]
        public Brush StrokeForTrue
        {
            get { return (Brush)GetValue(StrokeForTrueProperty); }
            set { SetValue(StrokeForTrueProperty, value); }
        }
        #endregion

        #region 隐藏属性绑定
        //隐藏表达式属性
        private static void OnHideExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Unlike the other expression callbacks, this one neither sets nor evaluates HideExpr.
            // After the BindingBrireraExpression call it passes HideExpr to
            // GWControlStatic.BindHideExpression.
            GWFlowLine ctrl = d as GWFlowLine;
            if (ctrl != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(ctrl, ctrl.HideExpression, HideExpressionProperty);
                GWControlStatic.BindHideExpression(ctrl, ctrl.HideExpr);
            }
        }

        [Description("控件是否隐藏表达式；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter Properties")]
        public string HideExpression
        {
            get
            {
                return (string)GetValue(HideExpressionProperty);
            }
            set { SetValue(HideExpressionProperty, value); }
        }
        #endregion


        /// <summary>
        /// The number of pixels added to or subtracted from each path's StrokeDashOffset on every
        /// tick. It is read on the UI thread inside the dispatched action, so a change takes effect
        /// on the next tick. For example, 1 pixel every 500 ms moves the dashes 2 pixels per
        /// second.
        /// </summary>
        [Description("单步流动前进步长，默认为1像素。"), Category("AlarmCenter Properties")]
        public float FlowSpanLength
        {
            get { return (float)GetValue(FlowSpanLengthProperty); }
            set { SetValue(FlowSpanLengthProperty, value); }
        }


        /// <summary>
        /// Writes the new value straight into the timer's Interval. System.Timers.Timer rejects
        /// zero or negative intervals with an ArgumentException.
        /// </summary>
        private static void OnFlashTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWFlowLine ctrl = d as GWFlowLine;
            if (ctrl != null)
            {
                ctrl.t.Interval = ctrl.FlashTime;
            }
        }

        [Description("单步流动间隔时间，默认为500毫秒。"), Category("AlarmCenter Properties")]
        public int FlashTime
        {
            get { return (int)GetValue(FlashTimeProperty); }
            set { SetValue(FlashTimeProperty, value); }
        }

        /// <summary>
        /// Only re-points and re-evaluates StopFlowExpr. The IsStopFlow binding to its Result is
        /// made in BindExpression on the first load, and only if StopFlowExpression was non-empty
        /// at that time.
        /// </summary>
        private static void OnStopFlowExpressionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWFlowLine ctrl = d as GWFlowLine;
            if (ctrl != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(ctrl, ctrl.StopFlowExpression, StopFlowExpressionProperty);
                ctrl.StopFlowExpr.Expression = ctrl.StopFlowExpression;
                ctrl.StopFlowExpr.Evaluate();
            }
        }

        [Description("是否停止流动表达式；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter Properties")]
        public string StopFlowExpression
        {
            get { return (string)GetValue(StopFlowExpressionProperty); }
            set { SetValue(StopFlowExpressionProperty, value); }
        }



        /// <summary>
        /// The timer is started or stopped here, and on Loaded and Unloaded. The default is true
        /// and the setter is private, so the paths flow only after a StopFlowExpression binding
        /// yields false. Without a StopFlowExpression the lines stay still.
        /// </summary>
        private static void OnIsStopFlowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWFlowLine ctrl = d as GWFlowLine;
            if (ctrl != null)
            {
                // True stops the timer and leaves the dash offset where it is. False restarts the
                // ticks from that same offset while the control is loaded.
                if (ctrl.IsStopFlow)
                {
                    ctrl.t.Stop();
                }
                else if (ctrl.IsLoaded)
                {
                    ctrl.t.Start();
                }
            }
        }

        [Description("流动是否停止。"), Category("AlarmCenter Properties")]
        public bool IsStopFlow
        {
            get { return (bool)GetValue(IsStopFlowProperty); }
            private set { SetValue(IsStopFlowProperty, value); }
        }

        /// <summary>
        /// Re-points and re-evaluates FlowDirectionExpr. The GWFlowDirection binding to its Result
        /// is set up in BindExpression.
        /// </summary>
        private static void OnGWFlowDirectionExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWFlowLine ctrl = d as GWFlowLine;
            if (ctrl != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(ctrl, ctrl.GWFlowDirectionExpression, GWFlowDirectionExpressionProperty);
                ctrl.FlowDirectionExpr.Expression = ctrl.GWFlowDirectionExpression;
                ctrl.FlowDirectionExpr.Evaluate();
            }
        }

        [Description("流动方向表达式，其结果True表示从起点流行终点，False表示从终点流向起点。；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter Properties")]
        public string GWFlowDirectionExpression
        {
            get { return (string)GetValue(GWFlowDirectionExpressionProperty); }
            set { SetValue(GWFlowDirectionExpressionProperty, value); }
        }


        /// <summary>
        /// Defaults to true, which subtracts FlowSpanLength on each tick; false adds it instead.
        /// The CLR setter is private, and within this class only the binding made in BindExpression
        /// changes the value.
        /// </summary>
        [Description("流动方向，True表示从起点流行终点，False表示从终点流向起点。"), Category("AlarmCenter Properties")]
        public bool GWFlowDirection
        {
            get { return (bool)GetValue(GWFlowDirectionProperty); }
            private set { SetValue(GWFlowDirectionProperty, value); }
        }

        private ExpressionEvaluation.ExpressionEval HideExpr; //用于解析HideExpression
        private ExpressionEvaluation.ExpressionEval StateExpr;   //用于解析StateExpression
        private ExpressionEvaluation.ExpressionEval StopFlowExpr;   //用于解析StopFlowExpression
        private ExpressionEvaluation.ExpressionEval FlowDirectionExpr;   //用于解析GWFlowDirectionExpression

        /// <summary>
        /// Filled once, on the first Loaded, with the canvas's direct Path children. Paths nested
        /// deeper or added after that are not in the list.
        /// </summary>
        public List<Path> ps = new List<Path>();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread. For that
        /// reason t_Elapsed marshals all Path and dependency property access through the Dispatcher.
        /// </summary>
        private System.Timers.Timer t = new System.Timers.Timer();

        /// <summary>
        /// All four evaluators are created before XAML assigns any property, because the
        /// property-changed callbacks use them.
        /// </summary>
        public GWFlowLine()
            : base()
        {
            HideExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            StopFlowExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            FlowDirectionExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            StateExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            Loaded += new RoutedEventHandler(GWFlowLine_Loaded);
            // Unloaded stops the timer, which would otherwise tick on, and Loaded starts it again.
            Unloaded += (sender, e) => t.Stop();
            // The FlashTime callback does not fire for the default value, so the interval is
            // copied here. AutoReset keeps the timer raising Elapsed repeatedly.
            t.Interval = FlashTime;
            t.AutoReset = true;
            t.Elapsed += new ElapsedEventHandler(t_Elapsed);
        }

        /// <summary>
        /// The count check runs on the timer thread. The offset changes are queued with
        /// BeginInvoke, which does not wait, so ticks pile up in the dispatcher queue while the UI
        /// thread is busy.
        /// </summary>
        private void t_Elapsed(object source, ElapsedEventArgs e)
        {
            if (ps.Count == 0)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // With FlowSpanLength 1, the forward direction takes an offset of 0 to -1, -2 and
                // so on, and the reverse direction takes it to 1, 2 and so on.
                if (GWFlowDirection)
                {
                    foreach (Path p in ps)
                    {
                        p.StrokeDashOffset -= FlowSpanLength;
                    }
                }
                else
                {
                    foreach (Path p in ps)
                    {
                        p.StrokeDashOffset += FlowSpanLength;
                    }

                }
            }));
        }
        /// <summary>
        /// Guards the one-time setup, because Loaded fires again each time the control rejoins a
        /// visual tree. The timer check at the end of the handler runs on every Loaded.
        /// </summary>
        private bool bLoaded = false;
        private void GWFlowLine_Loaded(object sender, RoutedEventArgs e)
        {
            if (!bLoaded)
            {
                bLoaded = true;
                try
                {
                    foreach (UIElement ui in Children)
                    {
                        Path p = ui as Path;
                        if (p != null)
                        {
                            // With Stretch set to None, each path keeps its own coordinates inside
                            // the canvas instead of being scaled.
                            p.Stretch = System.Windows.Media.Stretch.None;
                            ps.Add(p);
                        }
                    }
                    // With no Path children, no expression gets bound, so IsStopFlow stays at its
                    // default of true and the timer never starts.
                    if (ps.Count > 0)
                    {
                        BindStateExpression();
                        BindExpression();
                    }
                }
                catch (Exception ex)
                {
                    // A setup exception is shown in a message box and is not rethrown. Because
                    // bLoaded is already true, the setup is not retried on a later Loaded.
                    System.Windows.MessageBox.Show(ex.ToString());
                }
            }
            // On a reload the timer resumes only while IsStopFlow is false, reversing the stop
            // done by the Unloaded handler.
            if (!IsStopFlow)
            {
                t.Start();
            }
        }

        /// <summary>
        /// 绑定StopFlowExpression、GWFlowDirectionExpression表达式
        /// </summary>
        private void BindExpression()
        {

            // Each expression is loaded and evaluated before its binding is set, so the bound
            // property takes the current Result at once. An empty or null expression leaves its
            // property unbound at its default of true.
            if (!string.IsNullOrEmpty(StopFlowExpression))
            {
                StopFlowExpr.Expression = StopFlowExpression;
                StopFlowExpr.Evaluate();
                Binding bi = new Binding("Result");
                bi.Source = StopFlowExpr;
                // When Result differs from the default true, setting this binding raises
                // OnIsStopFlowPropertyChanged. IsLoaded is already true during Loaded, so the
                // timer starts.
                SetBinding(IsStopFlowProperty, bi);
            }

            // Same pattern as above; the binding sets the private GWFlowDirection from
            // FlowDirectionExpr.Result.
            if (!string.IsNullOrEmpty(GWFlowDirectionExpression))
            {
                FlowDirectionExpr.Expression = GWFlowDirectionExpression;
                FlowDirectionExpr.Evaluate();
                Binding bi = new Binding("Result");
                bi.Source = FlowDirectionExpr;
                SetBinding(GWFlowDirectionProperty, bi);
            }
        }

        /// <summary>
        /// 绑定StateExpression属性
        /// </summary>
        private void BindStateExpression()
        {
            // Only null is skipped. An empty string still goes on to bind, unlike the
            // IsNullOrEmpty checks in BindExpression.
            if (StateExpression == null)
            {
                return;
            }
            StateExpr.Expression = StateExpression;
            StateExpr.Evaluate();
            // One Binding instance is shared by every path, and each SetBinding call creates its
            // own binding expression from it. The StrokeForTrue and StrokeForFalse values current
            // at this moment are placed in ConverterParameter.
            Binding bi = new Binding("Result");
            bi.Source = StateExpr;
            bi.ConverterParameter = new object[] { StrokeForTrue, StrokeForFalse };
            bi.Converter = new StrokeConverter();


            foreach (Path p in ps)
            {
                p.SetBinding(Shape.StrokeProperty, bi);
            }
        }
    }
}
