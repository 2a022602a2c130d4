/*
 * Wraps content in a container that spins it with a storyboard driven by two expression
 * evaluators. The rotate expression's result is bound into RotateState, which starts, stops or
 * reverses the spin. The speed expression's result, in turns per second, is bound into
 * RotationSpeed, which sets direction and sweep duration. OnApplyTemplate appends a
 * RotateTransform after the existing RenderTransform. The first Loaded, or an expression change
 * once loaded, then builds the animation and both bindings. Until that build has run with a
 * non-blank RotateExpression, the state and speed callbacks do nothing, so the storyboard fields
 * are used only after RotatePropertiesIsInited is set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AlarmCenter.Core;
using AlarmCenter.DataCenter;

namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// 外壳的旋转Panel控件
    /// </summary>
    [Description("旋转容器控件，用于包含其它控件，对被包含者附加旋转行为属性。"), Category("AlarmCenter Properties")]
    public class GWContainer_Rotate : GWContainer
    {
        #region 依赖属性

        /// <summary>
        /// 控件的旋转表达式，表达式结果为真时旋转，为假时停止旋转。
        /// </summary>
        [Category("AlarmCenter 旋转属性"), Description("是否旋转表达式,Ture旋转False停止旋转；在设备模版中支持%EquipNo%占位符")]
        public string RotateExpression
        {
            get { return (string)GetValue(RotateExpressionProperty); }
            set { SetValue(RotateExpressionProperty, value); }
        }

        /// <summary>
        /// Each change rewrites the evaluator's expression and evaluates it at once; the result
        /// reaches RotateState only through the binding made when the animation is first built.
        /// </summary>
        public static readonly DependencyProperty RotateExpressionProperty =
            DependencyProperty.Register("RotateExpression", typeof(string), typeof(GWContainer_Rotate),
            new PropertyMetadata(null, new PropertyChangedCallback(OnRotateExpressionChanged)));


        private static void OnRotateExpressionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWContainer_Rotate ctrl = sender as GWContainer_Rotate;
            if (ctrl != null)
            {
                GWControlStatic.BindingBrireraExpression(ctrl, ctrl.RotateExpression, RotateExpressionProperty);
                ctrl.RotateExpr.Expression = ctrl.RotateExpression;
                // The evaluator object is kept and only its expression changes, so an existing
                // binding to its Result stays valid and carries the new result into RotateState.
                ctrl.RotateExpr.Evaluate();
                // Before Loaded, the Loaded handler does this work instead. Once loaded, this call
                // either builds the animation for the first time, for example when the expression
                // was blank at load, or only recomputes the centre point.
                if (ctrl.IsLoaded) ctrl.InitRotatePropertiesWhenFirstLoaded();
            }
        }

        /// <summary>
        /// 控件的旋转表达式结果，代表了旋转状态。
        /// </summary>
        [Description("控件的旋转表达式结果，代表了旋转状态。"), Category("AlarmCenter 旋转属性")]
        protected bool RotateState
        {
            get { return (bool)GetValue(RotateStateProperty); }
            set { SetValue(RotateStateProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so nothing spins until the bound result turns true; the callback runs
        /// only on an actual change of value.
        /// </summary>
        public static readonly DependencyProperty RotateStateProperty =
            DependencyProperty.Register("RotateState", typeof(bool), typeof(GWContainer_Rotate),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnRotateStateChanged)));

        private static void OnRotateStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            // Forwards to the instance method, which ignores the change until the animation has
            // been built.
            GWContainer_Rotate obj = sender as GWContainer_Rotate;
            obj.GWRotateOnRotateStateChanged();
        }

        /// <summary>
        /// 控件的旋转速度表达式。
        /// </summary>
        [Description("旋转速度表达式:N圈/秒，正数为顺时针旋转，负数逆时针旋转；在设备模版中支持%EquipNo%占位符"), Category("AlarmCenter 旋转属性")]
        public string RotationSpeedExpression
        {
            get { return (string)GetValue(RotationSpeedExpressionProperty); }
            set { SetValue(RotationSpeedExpressionProperty, value); }
        }

        /// <summary>
        /// The callback does not run for the default "1.0", so RotateSpeedExpr receives an
        /// expression only when RotationSpeedExpression is set explicitly; RotationSpeed itself
        /// starts at 0.
        /// </summary>
        public static readonly DependencyProperty RotationSpeedExpressionProperty =
            DependencyProperty.Register("RotationSpeedExpression", typeof(string), typeof(GWContainer_Rotate),
            new PropertyMetadata("1.0", new PropertyChangedCallback(OnRotationSpeedExpressionChanged)));

        private static void OnRotationSpeedExpressionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWContainer_Rotate ctrl = sender as GWContainer_Rotate;
            if (ctrl != null)
            {
                GWControlStatic.BindingBrireraExpression(ctrl, ctrl.RotationSpeedExpression, RotationSpeedExpressionProperty);
                ctrl.RotateSpeedExpr.Expression = ctrl.RotationSpeedExpression;
                ctrl.RotateSpeedExpr.Evaluate();
            }
        }

        /// <summary>
        /// 控件的旋转速度，N圈/秒。
        /// </summary>
        [Description("旋转速度，N圈/秒"), Category("AlarmCenter 旋转属性")]
        protected double RotationSpeed
        {
            // Filled by the OneWay binding through SpeedDoubleConverter; the sign chooses
            // direction and the magnitude gives turns per second.
            get { return (double)GetValue(RotationSpeedProperty); }
            set { SetValue(RotationSpeedProperty, value); }
        }
        /// <summary>
        /// 注册旋转速度的依赖属性。
        /// </summary>
        public static readonly DependencyProperty RotationSpeedProperty =
                DependencyProperty.Register
                (
                 "RotationSpeed",
                 typeof(double),
                 typeof(GWContainer_Rotate),
                 new PropertyMetadata((double)0, new PropertyChangedCallback(OnRotationSpeedChanged))
                );

        /// <summary>
        /// 旋转速度的属性改变事件。
        /// </summary>
        /// <param name="sender">依赖属性对象。</param>
        /// <param name="arg">属性改变的状态。</param>
        private static void OnRotationSpeedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            // Changes that arrive before the first build are ignored by the instance method; the
            // speed binding created by that build supplies the value afterwards.
            GWContainer_Rotate obj = sender as GWContainer_Rotate;
            obj.GWRotateOnRotateSpeedChanged();
        }

        /// <summary>
        /// 旋转起始角度。
        /// </summary>
        [Description("旋转起始角度，默认为0度，即正上方角度。"), Category("AlarmCenter 旋转属性")]
        public double RotateStartAngle
        {
            // Read when the animation is built and again on every state or speed change, so a new
            // value takes effect at the next such change, not at once.
            get { return (double)GetValue(RotateStartAngleProperty); }
            set { SetValue(RotateStartAngleProperty, value); }
        }
        /// <summary>
        /// 注册旋转起始角度的依赖属性。
        /// </summary>
        public static readonly DependencyProperty RotateStartAngleProperty =
                DependencyProperty.Register
                (
                 "RotateStartAngle",
                 typeof(double),
                 typeof(GWContainer_Rotate),
                 new FrameworkPropertyMetadata((double)0)
                );
        /// <summary>
        /// 旋转结束角度。
        /// </summary>
        [Description("旋转结束角度，默认为360度，即旋转一周后的正上方角度。"), Category("AlarmCenter 旋转属性")]
        public double RotateEndAngle
        {
            // Together with the start angle this sets one sweep; with the defaults 0 and 360 one
            // sweep is a full turn, and swapping From and To reverses the direction.
            get { return (double)GetValue(RotateEndAngleProperty); }
            set { SetValue(RotateEndAngleProperty, value); }
        }
        /// <summary>
        /// 注册旋转结束角度的依赖属性。
        /// </summary>
        public static readonly DependencyProperty RotateEndAngleProperty =
                DependencyProperty.Register
                (
                 "RotateEndAngle",
                 typeof(double),
                 typeof(GWContainer_Rotate),
                 new FrameworkPropertyMetadata((double)360)
                );
        /// <summary>
        /// 旋转角度是否自动往返。
        /// </summary>
        [Description("旋转角度是否自动往返，默认为否。"), Category("AlarmCenter 旋转属性")]
        public bool RotateAutoReverse
        {
            // Copied into the storyboard only once, when it is first built, so changing it
            // afterwards has no effect on a built control.
            get { return (bool)GetValue(RotateAutoReverseProperty); }
            set { SetValue(RotateAutoReverseProperty, value); }
        }
        /// <summary>
        /// 注册自动往返的依赖属性。
        /// </summary>
        public static readonly DependencyProperty RotateAutoReverseProperty =
                DependencyProperty.Register
                (
                 "RotateAutoReverse",
                 typeof(bool),
                 typeof(GWContainer_Rotate),
                 new FrameworkPropertyMetadata(false)
                );
        /// <summary>
        /// 旋转动画重复方式。
        /// </summary>
        [Description("旋转动画重复方式，默认是不断重复。"), Category("AlarmCenter 旋转属性")]
        public RepeatBehavior RotateRepeatBehavior
        {
            // Like AutoReverse, this is copied into the storyboard only at the first build.
            get { return (RepeatBehavior)GetValue(RotateRepeatBehaviorProperty); }
            set { SetValue(RotateRepeatBehaviorProperty, value); }
        }
        /// <summary>
        /// 注册动画重复方式的依赖属性。
        /// </summary>
        public static readonly DependencyProperty RotateRepeatBehaviorProperty =
                DependencyProperty.Register
                (
                 "RotateRepeatBehavior",
                 typeof(RepeatBehavior),
                 typeof(GWContainer_Rotate),
                 new FrameworkPropertyMetadata(RepeatBehavior.Forever)
                );
        /// <summary>
        /// 是否双状态旋转。
        /// </summary>
        [Description("是否当旋转表达式结果为真、假时，都进行旋转，但为假时为反向旋转；默认为否。"), Category("AlarmCenter 旋转属性")]
        public bool RotateBothState
        {
            // When true, a false RotateState also spins, from end angle back to start angle,
            // instead of stopping.
            get { return (bool)GetValue(RotateBothStateProperty); }
            set { SetValue(RotateBothStateProperty, value); }
        }
        /// <summary>
        /// 注册双状态旋转的依赖属性。
        /// </summary>
        public static readonly DependencyProperty RotateBothStateProperty =
                DependencyProperty.Register
                (
                 "RotateBothState",
                 typeof(bool),
                 typeof(GWContainer_Rotate),
                 new FrameworkPropertyMetadata(false)
                );
        /// <summary>
        /// 旋转中心点，与控件宽高比，相对值。
        /// </summary>
        [Description("旋转中心点，默认为控件中心点0.5，0.5。"), Category("AlarmCenter 旋转属性")]
        public Point RotateCenterPoint
        {
            // Relative to the rendered size: the centre is ActualWidth times X and ActualHeight
            // times Y, so (0.5, 0.5) on a 200 by 100 control gives (100, 50).
            get { return (Point)GetValue(RotateCenterPointProperty); }
            set { SetValue(RotateCenterPointProperty, value); }
        }
        /// <summary>
        /// 注册旋转中心点的依赖属性。
        /// </summary>
        public static readonly DependencyProperty RotateCenterPointProperty =
                DependencyProperty.Register
                (
                 "RotateCenterPoint",
                 typeof(Point),
                 typeof(GWContainer_Rotate),
                 new FrameworkPropertyMetadata(new Point(0.5, 0.5))
                );
        #endregion 

        #region 旋转变量
        /// <summary>
        /// 旋转故事板
        /// </summary>
        private Storyboard RotateStory;
        /// <summary>
        /// 旋转动画方法
        /// </summary>
        private DoubleAnimation RotateAnimation;
        /// <summary>
        /// 控件的旋转变量
        /// </summary>
        private RotateTransform RotateOnlyTransform;
        /// <summary>
        /// 旋转表达式计算器
        /// </summary>
        private ExpressionEvaluation.ExpressionEval RotateExpr;
        /// <summary>
        /// 旋转速度表达式计算器
        /// </summary>
        private ExpressionEvaluation.ExpressionEval RotateSpeedExpr;
        /// <summary>
        /// 旋转属性是否被初始化过，如果已经被初始化过，那么
        /// 在控件布局被每次更改时候，调整中心点位置。
        /// </summary>
        bool RotatePropertiesIsInited;
        #endregion

        #region 构造函数
        /// <summary>
        /// 静态构造函数，用于替换控件样式
        /// </summary>
        static GWContainer_Rotate()
        {
            // Makes the theme look up a style keyed to this class rather than the base container's
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(GWContainer_Rotate), new FrameworkPropertyMetadata(typeof(GWContainer_Rotate)));
        }

        /// <summary>
        /// 初始化一个新的GWContainer_Rotate实例。
        /// </summary>
        public GWContainer_Rotate()
            : base()
        {

            // Both evaluators exist from construction, so the expression callbacks can use them
            // even when a property is set before the control loads; each is told whether the
            // control is running outside a designer.
            RotateSpeedExpr = new ExpressionEvaluation.ExpressionEval(
                !DesignerProperties.GetIsInDesignMode(this));
            RotateExpr = new ExpressionEvaluation.ExpressionEval(
                !DesignerProperties.GetIsInDesignMode(this));
            RotatePropertiesIsInited = false;
            // Loaded can fire again when the control re-enters the visual tree; the init method
            // then only refreshes the centre.
            this.Loaded += new RoutedEventHandler(GWContainer_Rotate_Loaded);
        }

        /// <summary>
        /// 被切换样式时调用的方法，在实现类中现实控件内的逻辑。
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            //在这里，我们应该将transform添加到内部，才能实现该功能，
            //不过，这里可能不是好办法。
            TransformGroup group = new TransformGroup();
            //原始的，还有之前的 Transform
            group.Children.Add(this.RenderTransform);
            //这是固有的自身属性
            RotateOnlyTransform = new RotateTransform();
            // The rotation must stay the second child, because the storyboard targets
            // RenderTransform.Children[1]; any transform set earlier is kept as child 0 and
            // applied first.
            group.Children.Add(RotateOnlyTransform);
            // RotateOnlyTransform is null until this runs, so the first build relies on the
            // template having been applied before it.
            this.RenderTransform = group;

        }

        /// <summary>
        /// 第一次加载初始化属性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GWContainer_Rotate_Loaded(object sender, RoutedEventArgs e)
        {
            InitRotatePropertiesWhenFirstLoaded();
        }

        /// <summary>
        /// 在控件加载时候进行初始化，控件加载只完成一次。
        /// </summary>
        private void InitRotatePropertiesWhenFirstLoaded()
        {
            //没有赋任何值的前提下，完全没有任何设计与额外的
            //消耗
            if (string.IsNullOrWhiteSpace(RotateExpression))
            {
                // A blank expression leaves the control without a storyboard and with
                // RotatePropertiesIsInited false, so the state and speed callbacks stay inactive.
                return;
            }
            //得到中心点
            var centerPoint = RotateCenterPoint;
            // Later calls only refresh the centre, since ActualWidth and ActualHeight may have
            // changed since the last layout.
            if (RotatePropertiesIsInited)
            {//没有被更改
                //指定中心点
                RotateOnlyTransform.CenterX = this.ActualWidth * centerPoint.X;
                RotateOnlyTransform.CenterY = this.ActualHeight * centerPoint.Y;
                return;
            }
            // Set before the bindings below, so that the callbacks they trigger already act on the
            // new storyboard.
            RotatePropertiesIsInited = true;
            //指定中心点
            RotateOnlyTransform.CenterX = this.ActualWidth * centerPoint.X;
            RotateOnlyTransform.CenterY = this.ActualHeight * centerPoint.Y;
            //定义动画
            RotateAnimation = new DoubleAnimation();
            // The first direction is start to end; the speed and state callbacks may swap these
            // later.
            RotateAnimation.From = RotateStartAngle;
            RotateAnimation.To = RotateEndAngle;

            //开始旋转动画
            RotateStory = new Storyboard();

            //关键代码
            Storyboard.SetDesiredFrameRate(RotateStory, AlarmCenterTheme.DesiredFrameRate);
            //绑定动画效果
            RotateStory.Children.Add(RotateAnimation);
            RotateStory.AutoReverse = RotateAutoReverse;
            RotateStory.RepeatBehavior = RotateRepeatBehavior;
            Storyboard.SetTarget(RotateStory, this);
            // This path relies on the group built in OnApplyTemplate, with the rotation at index
            // 1.
            Storyboard.SetTargetProperty(RotateStory, new PropertyPath("RenderTransform.Children[1].(RotateTransform.Angle)"));
            //开启监听
            Binding SpeedBinding = new Binding("Result");
            SpeedBinding.Source = RotateSpeedExpr;
            SpeedBinding.Mode = BindingMode.OneWay;
            SpeedBinding.Converter = new SpeedDoubleConverter();
            // The speed binding is made before the state binding. A speed change while RotateState
            // is still false only stores the new Duration, so the later state binding starts the
            // storyboard with that duration already set.
            this.SetBinding(RotationSpeedProperty, SpeedBinding);
            //最后更新动画
            Binding binding = new Binding("Result");
            binding.Source = RotateExpr;
            // OneWay, so RotateState follows the evaluator's Result but never writes back to it.
            binding.Mode = BindingMode.OneWay;
            //绑定动画
            this.SetBinding(RotateStateProperty, binding);
        }


        private void GWRotateOnRotateStateChanged()
        {
            //避免运行时错误
            if (this == null)
            {
                return;
            }
            // Ignored until the animation exists; the centre is refreshed first because the size
            // may have changed since it was last set.
            if (RotatePropertiesIsInited)
            {//没有被更改
                //得到中心点
                var centerPoint = RotateCenterPoint;
                //指定中心点
                RotateOnlyTransform.CenterX = this.ActualWidth * centerPoint.X;
                RotateOnlyTransform.CenterY = this.ActualHeight * centerPoint.Y;
                //检查是否需要旋转了
                if (RotateBothState)
                {
                    // In both-state mode the result picks the direction: true runs start to end
                    // and false runs end to start. This overwrites any direction set earlier from
                    // a negative speed.
                    if (RotateState)
                    {//顺时针
                        RotateAnimation.From = RotateStartAngle;
                        RotateAnimation.To = RotateEndAngle;
                        // Passing true makes the storyboard controllable, which the Stop calls
                        // need; each Begin restarts from the current From angle.
                        RotateStory.Begin(this, true);
                    }
                    else
                    {//逆时针
                        RotateAnimation.From = RotateEndAngle;
                        RotateAnimation.To = RotateStartAngle;
                        RotateStory.Begin(this, true);
                    }
                }
                else
                {
                    // In single-state mode, true starts the spin with the current From, To and
                    // Duration, and false stops it.
                    if (RotateState)
                    {
                        RotateStory.Begin(this, true);
                    }
                    else
                    {
                        RotateStory.Stop(this);
                    }
                }
            }
        }
        private void GWRotateOnRotateSpeedChanged()
        {
            //避免运行时错误
            if (this == null)
            {
                return;
            }
            // The sign picks the direction: with start 0 and end 360, a speed of -2 gives From 360
            // and To 0, while a speed of 0 changes neither.
            if (RotatePropertiesIsInited)
            {//没有被更改
                //得到中心点
                var centerPoint = RotateCenterPoint;
                //指定中心点
                RotateOnlyTransform.CenterX = this.ActualWidth * centerPoint.X;
                RotateOnlyTransform.CenterY = this.ActualHeight * centerPoint.Y;
                //速度小于0，逆时针
                if (RotationSpeed < 0)
                {
                    //角度反转
                    RotateAnimation.From = RotateEndAngle;
                    RotateAnimation.To = RotateStartAngle;
                }
                if (RotationSpeed > 0)
                {//速度大于0，顺时针
                    //正常角度
                    RotateAnimation.From = RotateStartAngle;
                    RotateAnimation.To = RotateEndAngle;
                }
                // A zero speed stops the spin and skips the duration step, which would otherwise
                // divide by zero.
                if (RotationSpeed == 0)
                {//速度为0
                    RotateStory.Stop(this);
                }
                else
                {
                    //速度不为0，已经计算出了方向
                    if (RotateState)
                    {
                        // Stopping and beginning again makes the new Duration apply to the running
                        // spin. A speed of 2 gives 1/2 = 0.5 seconds per sweep, and -0.25 gives 4
                        // seconds. When RotateState is false the duration is only stored for the
                        // next start.
                        RotateStory.Stop(this);
                        //速度改变了，更新圈数
                        //计算速度
                        RotateAnimation.Duration = new Duration(TimeSpan.FromSeconds(1 / Math.Abs(RotationSpeed)));
                        //开始旋转动画
                        RotateStory.Begin(this, true);
                    }
                    else
                    {
                        //速度改变了，更新圈数
                        //计算速度
                        RotateAnimation.Duration = new Duration(TimeSpan.FromSeconds(1 / Math.Abs(RotationSpeed)));
                    }
                }
            }
        }
        #endregion
    }

}
