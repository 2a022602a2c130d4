/*
 * A WPF container that adds a rotation animation and a follow-a-path walking animation to whatever
 * it hosts, each switched on and off by an evaluated expression. Expression strings go into
 * ExpressionEval objects, and their Result values are bound into RotateState, RotationSpeed and
 * WalkState once the matching init method has run. The change handlers for those bound properties
 * then start, stop, reverse or re-time the storyboards. OnApplyTemplate must run before any init
 * method, because it builds the TransformGroup whose child indexes the storyboards' property paths
 * depend on. Each init method builds its storyboard and bindings once, on Loaded or on a later
 * expression change, and after that only recomputes pivot points.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using AlarmCenter.Core;
using System.Windows.Threading;

namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// 旋转和行走容器控件，用于包含其它控件，对被包含者附加旋转、沿路径行走行为属性。
    /// </summary>
    [Description("旋转和行走容器控件，用于包含其它控件，对被包含者附加旋转、沿路径行走行为属性。")]
    [Category("AlarmCenter Properties")]
    public class GWContainer_Rotate_Walk : GWContainer
    {
        /// <summary>
        /// 控件的设置旋转表达式。
        /// </summary>
        public static readonly DependencyProperty RotateExpressionProperty = DependencyProperty.Register("RotateExpression", typeof(string),
            typeof(GWContainer_Rotate_Walk), new PropertyMetadata(null, OnRotateExpressionChanged));

        [Description("是否旋转表达式,Ture旋转False停止旋转；在设备模版中支持%EquipNo%占位符")]
        [Category("AlarmCenter 旋转属性")]
        public string RotateExpression
        {
            get => (string)GetValue(RotateExpressionProperty);
            set => SetValue(RotateExpressionProperty, value);

        }

        /// <summary>
        /// Stores the new text in RotateExpr and evaluates it at once. If the control is already
        /// loaded, it also calls the rotate init. Before Loaded, the Loaded handler does that work
        /// later, once ActualWidth and ActualHeight have values to scale the pivot with.
        /// </summary>
        private static void OnRotateExpressionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            if (sender is GWContainer_Rotate_Walk container)
            {
                GWControlStatic.BindingBrireraExpression(container, container.RotateExpression, RotateExpressionProperty);
                container.RotateExpr.Expression = container.RotateExpression;
                container.RotateExpr.Evaluate();
                // On the first successful call this builds the storyboard and bindings. On later
                // calls it only recomputes the rotation centre. A blank expression makes it return
                // without doing either.
                if (container.IsLoaded) container.InitRotatePropertiesWhenFirstLoaded();
            }
        }

        /// <summary>
        /// 控件的旋转表达式的结果。
        /// </summary>
        public static readonly DependencyProperty RotateStateProperty =
            DependencyProperty.Register("RotateState", typeof(bool), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(false, OnRotateStateChanged));

        /// <summary>
        /// Runs whenever the Result bound from RotateExpr changes value, which can only happen
        /// after InitRotatePropertiesWhenFirstLoaded has set up that binding.
        /// </summary>
        private static void OnRotateStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            GWContainer_Rotate_Walk container = sender as GWContainer_Rotate_Walk;
            container.GWRotateOnRotateStateChanged();
        }

        [Description("控件的旋转表达式结果，代表了旋转状态。")]
        [Category("AlarmCenter 旋转属性")]
        protected bool RotateState
        {
            get => (bool)GetValue(RotateStateProperty);
            set => SetValue(RotateStateProperty, value);
        }

        /// <summary>
        /// 控件的旋转速度表达式。
        /// </summary>
        public static readonly DependencyProperty RotationSpeedExpressionProperty =
            DependencyProperty.Register("RotationSpeedExpression", typeof(string), typeof(GWContainer_Rotate_Walk), new PropertyMetadata("1.0", OnRotationSpeedExpressionChanged));

        /// <summary>
        /// Feeds the new text to RotateSpeedExpr and evaluates it. The resulting number reaches the
        /// animation only through the RotationSpeed binding made during rotate init.
        /// </summary>
        private static void OnRotationSpeedExpressionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            if (sender is GWContainer_Rotate_Walk container)
            {
                GWControlStatic.BindingBrireraExpression(container, container.RotationSpeedExpression, RotationSpeedExpressionProperty);
                container.RotateSpeedExpr.Expression = container.RotationSpeedExpression;
                container.RotateSpeedExpr.Evaluate();
            }
        }

        [Description("旋转速度表达式:N圈/秒，正数为顺时针旋转，负数逆时针旋转；在设备模版中支持%EquipNo%占位符")]
        [Category("AlarmCenter 旋转属性")]
        public string RotationSpeedExpression
        {
            get => (string)GetValue(RotationSpeedExpressionProperty);
            set => SetValue(RotationSpeedExpressionProperty, value);

        }

        /// <summary>
        /// 控件的旋转速度。
        /// </summary>
        public static readonly DependencyProperty RotationSpeedProperty =
            DependencyProperty.Register("RotationSpeed", typeof(double), typeof(GWContainer_Rotate_Walk), new PropertyMetadata(0.0, OnRotationSpeedChanged));

        /// <summary>
        /// Fires after SpeedDoubleConverter has turned RotateSpeedExpr.Result into a double. A
        /// change to or from 0 therefore also starts or stops the storyboard.
        /// </summary>
        private static void OnRotationSpeedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            if (sender is GWContainer_Rotate_Walk container)
                container.GWRotateOnRotateSpeedChanged();
        }

        [Description("旋转速度，N圈/秒")]
        [Category("AlarmCenter 旋转属性")]
        protected double RotationSpeed
        {
            get => (double)GetValue(RotationSpeedProperty);
            set => SetValue(RotationSpeedProperty, value);

        }

        /// <summary>
        /// 控件的旋转起始角度。
        /// </summary>
        public static readonly DependencyProperty RotateStartAngleProperty =
            DependencyProperty.Register("RotateStartAngle", typeof(double), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata((double)0));

        /// <summary>
        /// Becomes the animation's From at init. It is read again on every state or speed change,
        /// so later edits take effect at the next start.
        /// </summary>
        [Description("旋转起始角度，默认为0度，即正上方角度。")]
        [Category("AlarmCenter 旋转属性")]
        public double RotateStartAngle
        {
            get => (double)GetValue(RotateStartAngleProperty);
            set => SetValue(RotateStartAngleProperty, value);

        }

        /// <summary>
        /// 控件的旋转结束角度。
        /// </summary>
        public static readonly DependencyProperty RotateEndAngleProperty =
            DependencyProperty.Register("RotateEndAngle", typeof(double), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata((double)360));

        [Description("旋转结束角度，默认为360度，即旋转一周后的正上方角度。")]
        [Category("AlarmCenter 旋转属性")]
        public double RotateEndAngle
        {
            get => (double)GetValue(RotateEndAngleProperty);
            set => SetValue(RotateEndAngleProperty, value);

        }

        /// <summary>
        /// 控件的旋转是否自动往返。
        /// </summary>
        public static readonly DependencyProperty RotateAutoReverseProperty =
            DependencyProperty.Register("RotateAutoReverse", typeof(bool), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Copied onto RotateStory only once, during the first rotate init. Changing it afterwards
        /// does not affect the running storyboard.
        /// </summary>
        [Description("旋转角度是否自动往返，默认为否。")]
        [Category("AlarmCenter 旋转属性")]
        public bool RotateAutoReverse
        {
            get => (bool)GetValue(RotateAutoReverseProperty);
            set => SetValue(RotateAutoReverseProperty, value);

        }

        /// <summary>
        /// 控件的循环行为。
        /// </summary>
        public static readonly DependencyProperty RotateRepeatBehaviorProperty =
            DependencyProperty.Register("RotateRepeatBehavior", typeof(RepeatBehavior), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(RepeatBehavior.Forever));

        /// <summary>
        /// Like RotateAutoReverse, this is applied to RotateStory only at the first rotate init.
        /// </summary>
        [Category("AlarmCenter 旋转属性")]
        [Description("旋转动画重复方式，默认是不断重复。")]
        public RepeatBehavior RotateRepeatBehavior
        {
            get => (RepeatBehavior)GetValue(RotateRepeatBehaviorProperty);
            set => SetValue(RotateRepeatBehaviorProperty, value);

        }

        /// <summary>
        /// 控件的旋转正反转是否都执行。
        /// </summary>
        public static readonly DependencyProperty RotateBothStateProperty =
            DependencyProperty.Register("RotateBothState", typeof(bool), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// When true, a false RotateState plays the sweep from end angle to start angle instead of
        /// stopping. This overrides the direction chosen from the speed's sign.
        /// </summary>
        [Description("是否当旋转表达式结果为真、假时，都进行旋转，但为假时为反向旋转；默认为否。")]
        [Category("AlarmCenter 旋转属性")]
        public bool RotateBothState
        {
            get => (bool)GetValue(RotateBothStateProperty);
            set => SetValue(RotateBothStateProperty, value);
        }

        /// <summary>
        /// 控件的旋转中心点。
        /// </summary>
        public static readonly DependencyProperty RotateCenterPointProperty =
            DependencyProperty.Register("RotateCenterPoint", typeof(Point), typeof(GWContainer_Rotate_Walk),
                                        new FrameworkPropertyMetadata(new Point(0.5, 0.5)));

        /// <summary>
        /// Given as fractions of the control's size. On a 200x100 control, the default (0.5, 0.5)
        /// puts the pivot at (100, 50).
        /// </summary>
        [Description("旋转中心点，默认为控件中心点0.5，0.5。")]
        [Category("AlarmCenter 旋转属性")]
        public Point RotateCenterPoint
        {
            get => (Point)GetValue(RotateCenterPointProperty);
            set => SetValue(RotateCenterPointProperty, value);

        }

        /// <summary>
        /// 控件的行走路径。
        /// </summary>
        public static readonly DependencyProperty WalkPathProperty =
            DependencyProperty.Register("WalkPath", typeof(Path), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Its private setter is never called. The value comes only from the ElementName binding
        /// that OnPathNamePropertyChanged creates.
        /// </summary>
        [Description("行走路径。")]
        [Category("AlarmCenter 路径行走属性")]
        public Path WalkPath
        {
            get => (Path)GetValue(WalkPathProperty);
            private set => SetValue(WalkPathProperty, value);

        }

        /// <summary>
        /// 控件的行走路径名称。
        /// </summary>
        public static readonly DependencyProperty PathNameProperty =
            DependencyProperty.Register("PathName", typeof(string), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(null, OnPathNamePropertyChanged));

        /// <summary>
        /// Each change replaces the WalkPath binding with one that looks up the element of that
        /// name in the control's name scope. This handler does not run the walk init itself; that
        /// happens on Loaded or when WalkExpression changes.
        /// </summary>
        private static void OnPathNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            if (sender is GWContainer_Rotate_Walk container)
            {
                Binding binding = new Binding
                {
                    ElementName = container.PathName,
                    Mode = BindingMode.OneWay,
                };
                container.SetBinding(WalkPathProperty, binding);
            }
        }

        [Description("行走路径。")]
        [Category("AlarmCenter 路径行走属性")]
        public string PathName
        {
            get => (string)GetValue(PathNameProperty);
            set => SetValue(PathNameProperty, value);

        }

        /// <summary>
        /// 控件的行走表达式。
        /// </summary>
        public static readonly DependencyProperty WalkExpressionProperty =
            DependencyProperty.Register("WalkExpression", typeof(string),
                typeof(GWContainer_Rotate_Walk), new PropertyMetadata(string.Empty, OnWalkExpressionChanged));

        /// <summary>
        /// Mirrors the rotate expression handler. After evaluation, a loaded control runs the walk
        /// init, which needs both a non-blank expression and a resolved WalkPath.
        /// </summary>
        private static void OnWalkExpressionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            if (sender is GWContainer_Rotate_Walk container)
            {
                GWControlStatic.BindingBrireraExpression(container, container.WalkExpression, WalkExpressionProperty);
                container.WalkExpr.Expression = container.WalkExpression;
                container.WalkExpr.Evaluate();
                if (container.IsLoaded) container.InitWalkPropertiesWhenFirstLoaded();
            }
        }

        [Description("行走状态表达式,Ture行走False停止行走；在设备模版中支持%EquipNo%占位符")]
        [Category("AlarmCenter 路径行走属性")]
        public string WalkExpression
        {
            get => (string)GetValue(WalkExpressionProperty);
            set => SetValue(WalkExpressionProperty, value);
        }

        /// <summary>
        /// 控件的行走表达式的结果。
        /// </summary>
        public static readonly DependencyProperty WalkStateProperty =
            DependencyProperty.Register("WalkState", typeof(bool), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(false, OnWalkStateChanged));

        /// <summary>
        /// Runs when the bound WalkExpr.Result changes. By that point WalkStory and
        /// WalkDirAnimation exist, because the binding is only set at the end of the walk init.
        /// </summary>
        private static void OnWalkStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (null == sender)
                return;
            GWContainer_Rotate_Walk container = sender as GWContainer_Rotate_Walk;
            if (container.WalkState)
            {
                // WalkStory always holds the X and Y animations, so a count of 2 means no
                // direction animation and 3 means it is present. Adding or removing it here lets a
                // change to WalkWithDirection take effect at the next start.
                if (container.WalkWithDirection)
                {
                    if (container.WalkStory.Children.Count == 2)
                        container.WalkStory.Children.Add(container.WalkDirAnimation);
                    // Passing true makes the storyboard controllable. Without that, the
                    // Stop(container) call in the false branch would have no effect on it.
                    container.WalkStory.Begin(container, true);
                }
                else
                {
                    if (container.WalkStory.Children.Count == 3)
                        container.WalkStory.Children.Remove(container.WalkDirAnimation);
                    container.WalkStory.Begin(container, true);
                }

            }
            else
            {
                // Stop ends the clocks, so the translate and rotate values fall back to their base
                // values. The control returns to its untranslated place rather than pausing on the
                // path.
                container.WalkStory.Stop(container);
            }
        }

        /// <summary>
        /// The setter is protected, and the value is normally driven by the binding to
        /// WalkExpr.Result.
        /// </summary>
        public bool WalkState
        {
            get => (bool)GetValue(WalkStateProperty);
            protected set => SetValue(WalkStateProperty, value);

        }

        /// <summary>
        /// 控件的行走周期。
        /// </summary>
        [Category("AlarmCenter 路径行走属性")]
        [Description("行走路径。")]
        public Duration WalkDuration
        {
            get => (Duration)GetValue(WalkDurationProperty);
            set => SetValue(WalkDurationProperty, value);

        }

        /// <summary>
        /// The default is 10 seconds for one pass along the path. The value is copied into all
        /// three path animations only at the first walk init.
        /// </summary>
        public static readonly DependencyProperty WalkDurationProperty =
             DependencyProperty.Register("WalkDuration", typeof(Duration), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(new Duration(new TimeSpan(0, 0, 10))));

        /// <summary>
        /// It is read at walk init and again on every WalkState change. That is why toggling it
        /// works without rebuilding the storyboard.
        /// </summary>
        [Description("行走时是否朝向路径方向。")]
        [Category("AlarmCenter 路径行走属性")]
        public bool WalkWithDirection
        {
            get => (bool)GetValue(WalkWithDirectionProperty);
            set => SetValue(WalkWithDirectionProperty, value);

        }

        /// <summary>
        /// 控件的行走是否朝向路径方向。
        /// </summary>
        public static readonly DependencyProperty WalkWithDirectionProperty =
            DependencyProperty.Register("WalkWithDirection", typeof(bool), typeof(GWContainer_Rotate_Walk), new UIPropertyMetadata(false));

        /// <summary>
        /// 控件的行走是否自动往返。
        /// </summary>
        public static readonly DependencyProperty WalkAutoReverseProperty =
            DependencyProperty.Register("WalkAutoReverse", typeof(bool), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Copied onto each path animation, not onto the storyboard, and only at the first walk
        /// init.
        /// </summary>
        [Description("行走是否自动往返，默认为否。")]
        [Category("AlarmCenter 路径行走属性")]
        public bool WalkAutoReverse
        {
            get => (bool)GetValue(WalkAutoReverseProperty);
            set => SetValue(WalkAutoReverseProperty, value);

        }

        /// <summary>
        /// 控件的行走循环行为。
        /// </summary>
        public static readonly DependencyProperty WalkRepeatBehaviorProperty =
            DependencyProperty.Register("WalkRepeatBehavior", typeof(RepeatBehavior), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(RepeatBehavior.Forever));

        /// <summary>
        /// Applied per animation at the first walk init. All three path animations therefore repeat
        /// in step.
        /// </summary>
        [Description("行走动画重复方式，默认是不断重复。")]
        [Category("AlarmCenter 路径行走属性")]
        public RepeatBehavior WalkRepeatBehavior
        {
            get => (RepeatBehavior)GetValue(WalkRepeatBehaviorProperty);
            set => SetValue(WalkRepeatBehaviorProperty, value);

        }

        /// <summary>
        /// 控件的行走落地点。
        /// </summary>
        public static readonly DependencyProperty WalkGroundPointProperty =
            DependencyProperty.Register("WalkGroundPoint", typeof(Point), typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(new Point(0.5, 1)));

        /// <summary>
        /// Used as the pivot of the direction rotation. On a 40x60 control, the default (0.5, 1)
        /// pivots around (20, 60), the middle of the bottom edge.
        /// </summary>
        [Category("AlarmCenter 路径行走属性")]
        [Description("行走接地点，默认为控件正下方底部0.5，1。")]
        public Point WalkGroundPoint
        {
            get => (Point)GetValue(WalkGroundPointProperty);
            set => SetValue(WalkGroundPointProperty, value);
        }

        //下面是控件的控制变量的定义

        private Storyboard RotateStory;
        /// <summary>
        /// Holds a reference to the animation so the state and speed handlers can swap From and To
        /// and change Duration without rebuilding RotateStory.
        /// </summary>
        private DoubleAnimation RotateAnimation;
        private RotateTransform RotateOnlyTransform;
        private ExpressionEvaluation.ExpressionEval RotateExpr;
        private ExpressionEvaluation.ExpressionEval RotateSpeedExpr;
        /// <summary>
        /// These flags make each init build its storyboard and bindings only once. Repeated calls
        /// from Loaded or from expression changes only recentre.
        /// </summary>
        private bool RotatePropertiesIsInited;

        /// <summary>
        /// Built at walk init with the X and Y path animations. The direction animation is added or
        /// removed on each WalkState change.
        /// </summary>
        private Storyboard WalkStory;
        private DoubleAnimationUsingPath WalkTXAnimation;
        private DoubleAnimationUsingPath WalkTYAnimation;
        private DoubleAnimationUsingPath WalkDirAnimation;
        private RotateTransform WalkDirRTrans;
        /// <summary>
        /// Takes index 3 in the TransformGroup. It keeps WalkTTrans at index 4, where the walk
        /// property paths expect it.
        /// </summary>
        private RotateTransform WalkInsideRTrans;
        private TranslateTransform WalkTTrans;
        private ExpressionEvaluation.ExpressionEval WalkExpr;
        private bool WalkPropertiesIsInited;

        /// <summary>
        /// Points the default style key at this type, so the theme style for this class, not the
        /// one for GWContainer, supplies its template.
        /// </summary>
        static GWContainer_Rotate_Walk()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GWContainer_Rotate_Walk), new FrameworkPropertyMetadata(typeof(GWContainer_Rotate_Walk)));
        }

        public GWContainer_Rotate_Walk():base()
        {
            // Each evaluator receives false inside the designer and true at run time.
            RotateSpeedExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            RotateExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            RotatePropertiesIsInited = false;
            WalkExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            WalkPropertiesIsInited = false;
            // The init methods depend on Loaded because ActualWidth and ActualHeight, which scale
            // both pivot points, are zero before the first layout pass.
            this.Loaded += GWContainer_Rotate_Walk_Loaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Child order matters: [0] the existing RenderTransform, [1] rotation, [2] walk
            // direction, [3] inner rotation, [4] walk translation. The storyboard property paths
            // address these indexes by number.
            TransformGroup tg = new TransformGroup();

            //初始化构造变换的对象，将存放在变换组中
            tg.Children.Add(this.RenderTransform);
            // These fields must be created here, before any init runs. The init methods and
            // handlers dereference them when they set centres.
            RotateOnlyTransform = new RotateTransform();
            WalkDirRTrans = new RotateTransform();
            WalkInsideRTrans = new RotateTransform();
            WalkTTrans = new TranslateTransform();

            //将变换组添加到控件的变换属性中

            tg.Children.Add(RotateOnlyTransform);
            tg.Children.Add(WalkDirRTrans);
            tg.Children.Add(WalkInsideRTrans);
            tg.Children.Add(WalkTTrans);
            // Because the translation is last in the group, the offset along the path is applied
            // after every rotation and is not turned by them.
            this.RenderTransform = tg;
        }

        //为控件的旋转、行走两个属性小部件的初始化绑定进行了设计。
        //想法在于控件刚启载入时才会进行初始化，而且只进行一次初始化。
        private void GWContainer_Rotate_Walk_Loaded(object sender, RoutedEventArgs e)
        {
            // Both inits run on every Loaded event. After the first time, each one only recomputes
            // its pivot for the current size.
            InitRotatePropertiesWhenFirstLoaded();
            InitWalkPropertiesWhenFirstLoaded();
        }

        private void InitRotatePropertiesWhenFirstLoaded()
        {
            // Without a rotate expression the rotation is never initialised, and the later state
            // and speed handlers do nothing because the inited flag stays false.
            if (string.IsNullOrWhiteSpace(RotateExpression))
                return;
            //每次都重设中心点
            Point RateCenterPoint = RotateCenterPoint;
            // The pivot is recomputed on each call because the size may have changed since the
            // storyboard was built.
            if (RotatePropertiesIsInited)
            {
                RotateOnlyTransform.CenterX = this.ActualWidth * RateCenterPoint.X;
                RotateOnlyTransform.CenterY = this.ActualHeight * RateCenterPoint.Y;
                return;
            }
            RotatePropertiesIsInited = true;

            RotateOnlyTransform.CenterX = this.ActualWidth * RateCenterPoint.X;
            RotateOnlyTransform.CenterY = this.ActualHeight * RateCenterPoint.Y;

            //初始化角度变换动画属性
            RotateAnimation = new DoubleAnimation();
            // The first sweep runs from start to end. Later the speed sign or RotateBothState may
            // swap the two.
            RotateAnimation.From = RotateStartAngle;
            RotateAnimation.To = RotateEndAngle;

            //初始化故事版
            RotateStory = new Storyboard();
            // Limits how often this storyboard asks for frames, using the shared theme value.
            Timeline.SetDesiredFrameRate(RotateStory, AlarmCenterTheme.DesiredFrameRate);
            RotateStory.Children.Add(RotateAnimation);
            RotateStory.AutoReverse = RotateAutoReverse;
            RotateStory.RepeatBehavior = RotateRepeatBehavior;
            Storyboard.SetTarget(RotateStory, this);
            // Children[1] is the RotateOnlyTransform placed there by OnApplyTemplate. Reordering
            // the group would make this animate a different transform.
            Storyboard.SetTargetProperty(RotateStory, new PropertyPath("RenderTransform.Children[1].(RotateTransform.Angle)"));

            //绑定旋转速度，旋转状态，
            Binding binding = new Binding("Result")
            {
                Source = RotateSpeedExpr,
                Mode = BindingMode.OneWay,
                Converter = new SpeedDoubleConverter()
            };
            // The speed binding is set before the state binding. If the speed is non-zero, the
            // animation's Duration is already set by the time a true state starts it.
            SetBinding(RotationSpeedProperty, binding);

            binding = new Binding("Result")
            {
                Source = RotateExpr,
                Mode = BindingMode.OneWay
            };
            // Once this binding is set, the current Result pushes a value. When it is true,
            // OnRotateStateChanged starts the storyboard straight away.
            SetBinding(RotateStateProperty, binding);
        }

        /// <summary>
        /// Recentres and then follows RotateState. If the rotation was never initialised, a state
        /// change is ignored.
        /// </summary>
        private void GWRotateOnRotateStateChanged()
        {
            if (this != null && RotatePropertiesIsInited)
            {
                Point RateCenterPoint = RotateCenterPoint;
                RotateOnlyTransform.CenterX = this.ActualWidth * RateCenterPoint.X;
                RotateOnlyTransform.CenterY = this.ActualHeight * RateCenterPoint.Y;
                // In both-state mode, true plays start to end and false plays end to start. Both
                // restart the storyboard from the beginning.
                if (RotateBothState)
                {
                    if (RotateState)
                    {
                        RotateAnimation.From = RotateStartAngle;
                        RotateAnimation.To = RotateEndAngle;
                        RotateStory.Begin(this, true);
                    }
                    else
                    {
                        RotateAnimation.From = RotateEndAngle;
                        RotateAnimation.To = RotateStartAngle;
                        RotateStory.Begin(this, true);
                    }

                }
                else
                {
                    // In the plain mode, true restarts the current sweep and false stops it.
                    // Stopping resets the angle to its base value.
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

        /// <summary>
        /// Maps the speed's sign to the sweep direction and its size to the sweep time. For
        /// example, -2 gives From = end angle, To = start angle and a Duration of 1/2 = 0.5 s.
        /// </summary>
        private void GWRotateOnRotateSpeedChanged()
        {
            if (this != null && RotatePropertiesIsInited)
            {
                Point RateCenterPoint = RotateCenterPoint;
                RotateOnlyTransform.CenterX = this.ActualWidth * RateCenterPoint.X;
                RotateOnlyTransform.CenterY = this.ActualHeight * RateCenterPoint.Y;

                //当转速更新时，修改故事版每圈一动动作范围和圈数
                if (RotationSpeed < 0.0)
                {
                    // A negative speed reverses the sweep. A speed of exactly 0 leaves From and To
                    // as they were.
                    RotateAnimation.From = RotateEndAngle;
                    RotateAnimation.To = RotateStartAngle;
                }
                if (RotationSpeed > 0.0)
                {
                    RotateAnimation.From = RotateStartAngle;
                    RotateAnimation.To = RotateEndAngle;
                }


                //可能会改变圈数，保持当前状态的还是标志属性
                if (RotationSpeed == 0.0)  //当转速为0时，不旋转即可
                {
                    // A speed of 0 stops rotation even while RotateState is true. Only a later
                    // non-zero speed or a state change restarts it.
                    RotateStory.Stop(this);
                }
                else  //当转速不为0时，需要改为运动状态才能变速，否则变速完成因为标志属性未改变，不会改变运动状态
                {
                    // A new Duration on an animation already running is not picked up by its
                    // clock, so a running rotation is stopped, retimed and begun again. For
                    // example, 0.5 revolutions per second gives 1/0.5 = 2 seconds per sweep.
                    if (RotateState)
                    {
                        RotateStory.Stop(this);
                        RotateAnimation.Duration = new Duration(TimeSpan.FromSeconds(1 / Math.Abs(RotationSpeed)));
                        RotateStory.Begin(this, true);
                    }
                    else
                    {
                        // When the rotation is stopped, only the Duration is stored, and the next
                        // Begin from a state change uses it.
                        RotateAnimation.Duration = new Duration(TimeSpan.FromSeconds(1 / Math.Abs(RotationSpeed)));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the walking storyboard once both a walk expression and a resolved path exist. If
        /// either is missing, it returns and waits for a later Loaded or expression change.
        /// </summary>
        private void InitWalkPropertiesWhenFirstLoaded()
        {
            if (string.IsNullOrWhiteSpace(WalkExpression) || WalkPath == null)
                return;

            Point RateGroundPoint = WalkGroundPoint;
            // On later calls only the direction pivot is updated, to match the current size.
            if (WalkPropertiesIsInited)
            {
                WalkDirRTrans.CenterX = this.ActualWidth * RateGroundPoint.X;
                WalkDirRTrans.CenterY = this.ActualHeight * RateGroundPoint.Y;
                return;
            }
            // The direction rotation turns the control around its ground point, not around its
            // top-left corner.
            WalkPropertiesIsInited = true;

            //将其接地点与路径上某点对齐，不像传统WPF以按钮中心点对齐路径某点
            WalkDirRTrans.CenterX = this.ActualWidth * RateGroundPoint.X;
            WalkDirRTrans.CenterY = this.ActualHeight * RateGroundPoint.Y;

            //构造绑定对象以便生成故事版中的每个动画动作。
            //这里需要将控件的路径路径信息传递转化成完整的几何路径传给路径动画对象。
            Binding DataBinding = new Binding();
            // One binding object is shared by all three path animations. Each gets WalkPath.Data
            // flattened by WalkPathConverter, so a replaced path's geometry flows into the
            // animations.
            DataBinding.Path = new PropertyPath("WalkPath.Data");
            DataBinding.Source = this;
            DataBinding.Converter = new WalkPathConverter();
            DataBinding.Mode = BindingMode.OneWay;//绑定只读

            //构造角度变换动画
            WalkDirAnimation = new DoubleAnimationUsingPath();
            //初始化动画行走周期时间以及循环次数
            WalkDirAnimation.Duration = WalkDuration;
            // Duration, repeat and auto-reverse are set the same way on all three path animations
            // so they stay in step.
            WalkDirAnimation.RepeatBehavior = WalkRepeatBehavior;
            WalkDirAnimation.AutoReverse = WalkAutoReverse;

            //为动画绑定动画路径
            BindingOperations.SetBinding(WalkDirAnimation, DoubleAnimationUsingPath.PathGeometryProperty, DataBinding);
            //设置角度变换跟随路径切线
            WalkDirAnimation.Source = PathAnimationSource.Angle;
            //指向路径的切线，XAML中： Storyboard.TargetName="PathAnimatedImageRotateTransform" Storyboard.TargetProperty="Angle" />
            Storyboard.SetTargetProperty(WalkDirAnimation, new PropertyPath("RenderTransform.Children[2].(RotateTransform.Angle)"));


            //构造X平移动画、Y平移动画
            //X平移动画
            WalkTXAnimation = new DoubleAnimationUsingPath();
            // The X and Y animations read positions along the same geometry and write them into
            // the TranslateTransform at index 4. The direction animation writes the tangent angle
            // into index 2.
            WalkTXAnimation.Duration = WalkDuration;
            WalkTXAnimation.RepeatBehavior = WalkRepeatBehavior;
            WalkTXAnimation.AutoReverse = WalkAutoReverse;
            BindingOperations.SetBinding(WalkTXAnimation, DoubleAnimationUsingPath.PathGeometryProperty, DataBinding);
            // PathAnimationSource.X yields the X coordinate of the current point on the path. The
            // Y animation below does the same for Y.
            WalkTXAnimation.Source = PathAnimationSource.X;
            Storyboard.SetTargetProperty(WalkTXAnimation, new PropertyPath("RenderTransform.Children[4].(TranslateTransform.X)"));

            //y平移动画
            WalkTYAnimation = new DoubleAnimationUsingPath();
            WalkTYAnimation.Duration = WalkDuration;
            WalkTYAnimation.RepeatBehavior = WalkRepeatBehavior;
            WalkTYAnimation.AutoReverse = WalkAutoReverse;
            BindingOperations.SetBinding(WalkTYAnimation, DoubleAnimationUsingPath.PathGeometryProperty, DataBinding);
            WalkTYAnimation.Source = PathAnimationSource.Y;
            // No Storyboard.SetTarget is used for the walk animations. They act on the element
            // passed to WalkStory.Begin, which is this control.
            Storyboard.SetTargetProperty(WalkTYAnimation, new PropertyPath("RenderTransform.Children[4].(TranslateTransform.Y)"));


            //构造故事版，将几个动画的属性加入故事版
            WalkStory = new Storyboard();
            // The X and Y animations come first, so the child count of 2 or 3 in
            // OnWalkStateChanged shows whether the direction animation is in the storyboard.
            WalkStory.Children.Add(WalkTXAnimation);
            WalkStory.Children.Add(WalkTYAnimation);
            // Whether the direction animation is included here is decided at build time.
            // OnWalkStateChanged re-checks it at every start.
            if (WalkWithDirection)
                WalkStory.Children.Add(WalkDirAnimation);
            Binding binding = new Binding("Result")
            {
                Source = WalkExpr,
                Mode = BindingMode.OneWay
            };
            // Setting this binding pushes the current Result, so a true walk expression starts the
            // walk as soon as the walk is initialised.
            SetBinding(WalkStateProperty, binding);
        }

    }


    

    #region-----------------------------转换类--------------------------------------------------

    /// <summary>
    /// Turns an expression Result into the double that drives RotationSpeed.
    /// </summary>
    public class SpeedDoubleConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                return System.Convert.ToDouble(value);
            }
            catch (SystemException)
            {
                // A Result that cannot be read as a number, such as text or an out-of-range value,
                // becomes 0, and a speed of 0 stops the rotation.
                return 0d;
            }
        }

        /// <summary>
        /// Only used in one-way bindings, so converting back is never needed.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 将控件的Path属性的源数据Data转化成几何状态的
    /// </summary>
    public class WalkPathConverter : IValueConverter
    {
        /// <summary>
        /// DoubleAnimationUsingPath needs a PathGeometry, but a Path's Data written as
        /// mini-language text in XAML is a StreamGeometry. This converter turns one into the other.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a StreamGeometry, including null, becomes null, and the path
            // animations are then left without a geometry.
            if ((value as StreamGeometry) == null)
                return null;
            // Flattening replaces curves with short straight segments, giving the path animations
            // a PathGeometry they can sample for position and tangent.
            return (value as StreamGeometry).GetFlattenedPathGeometry();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding that uses this converter is one-way, so converting back is never needed.
            throw new NotSupportedException();
        }

    }
    #endregion
}
