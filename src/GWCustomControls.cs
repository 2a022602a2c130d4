/*
 * Two WPF controls turn expression strings into on-screen state by giving them to ExpressionEval
 * engines and binding each engine's Result onto a dependency property. GWTextBox is a read-only
 * text box whose IsAlarm follows its status expression. GWButton's GWState follows its state
 * expression; GWState in turn swaps the button's content and brushes and decides which command a
 * click runs. Each control builds its engines in the constructor, reloads an engine when the
 * matching expression property changes, and connects Result to its own property only once the
 * template is applied. Hide and flash expressions, command strings and command execution are
 * passed to GWControlStatic helpers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ExpressionEvaluation;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// 代表“WPF控件名称空间下，AlarmCenter Properties分类下，继承自Textbox的，实现IGWControl接口的GWTextBox接口”
    /// </summary>
    [Category("AlarmCenter Properties")]
    [Description("用于显示字符文本。")]
    public class GWTextBox : TextBox, IGWControl
    {
        /// <summary>
        /// 状态表达式依赖属性
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty;
        /// <summary>
        /// 报警状态依赖属性，为真则报警
        /// </summary>
        public static readonly DependencyProperty IsAlarmProperty;
        /// <summary>
        /// 表达式结果为假时显示的文字
        /// </summary>
        public static readonly DependencyProperty GWTextForFalseProperty;
        /// <summary>
        /// 表达式结果为真时显示的文字
        /// </summary>
        public static readonly DependencyProperty GWTextForTrueProperty;

        /// <summary>
        /// 报警时的前景色
        /// </summary>
        public static readonly DependencyProperty AlarmForegroundProperty;

        /// <summary>
        /// 报警时的背景色
        /// </summary>
        public static readonly DependencyProperty AlarmBackgroudProperty;

        /// <summary>
        /// 报警时的边框色
        /// </summary>
        public static readonly DependencyProperty AlarmBorderBrushProperty;

        /// <summary>
        /// 隐藏表达式依赖属性
        /// </summary>
        public static readonly DependencyProperty HideExpressionProperty;

        /// <summary>
        /// 闪烁依赖属性
        /// </summary>
        public static readonly DependencyProperty FlashExpressionProperty;

        /// <summary>
        /// 正在闪烁依赖属性
        /// </summary>
        public static readonly DependencyProperty IsFlashingProperty;

        /// <summary>
        /// Runs once per type, before the first instance is created, so each dependency property
        /// identifier below is registered once. The registered names are the ones WPF uses to
        /// resolve style setters and binding paths. Only Expression, HideExpression and
        /// FlashExpression have change callbacks; the other properties just store values.
        /// </summary>
        static GWTextBox()
        {
            // Registered with no default value, so Expression starts as null. The callback fires
            // only when a value is assigned, never for the initial default.
            GWTextBox.ExpressionProperty = DependencyProperty.Register("Expression", typeof(string), typeof(GWTextBox),
                new UIPropertyMetadata(new PropertyChangedCallback(GWTextBox.OnExpressionPropertyChanged)));
            // The default of false keeps IsAlarm off until BindExpressionEval connects it to
            // Expr.Result.
            GWTextBox.IsAlarmProperty = DependencyProperty.Register("IsAlarm", typeof(bool), typeof(GWTextBox),
                new UIPropertyMetadata(false));
            // GWTextForFalse and the next registration, GWTextForTrue, use empty metadata, so they
            // default to null and have no change callback.
            GWTextBox.GWTextForFalseProperty = DependencyProperty.Register("GWTextForFalse", typeof(string), typeof(GWTextBox),
              new UIPropertyMetadata());
            GWTextBox.GWTextForTrueProperty = DependencyProperty.Register("GWTextForTrue", typeof(string), typeof(GWTextBox),
              new UIPropertyMetadata());

            // The registered names AlarmForeground, AlarmBackgroud and AlarmBorderBrush differ
            // from the CLR wrappers TrueForeground, TrueBackgroud and TrueBorderBrush below. Style
            // setters and binding paths must use the registered names.
            GWTextBox.AlarmForegroundProperty = DependencyProperty.Register("AlarmForeground", typeof(Brush), typeof(GWTextBox),
              new UIPropertyMetadata());
            GWTextBox.AlarmBackgroudProperty = DependencyProperty.Register("AlarmBackgroud", typeof(Brush), typeof(GWTextBox),
              new UIPropertyMetadata());
            GWTextBox.AlarmBorderBrushProperty = DependencyProperty.Register("AlarmBorderBrush", typeof(Brush), typeof(GWTextBox),
              new UIPropertyMetadata());

            // HideExpression and FlashExpression both default to null. FlashExpression's
            // FrameworkPropertyMetadata carries no options here beyond the callback.
            GWTextBox.HideExpressionProperty = DependencyProperty.Register("HideExpression", typeof(string), typeof(GWTextBox),
                new UIPropertyMetadata(new PropertyChangedCallback(OnHideExpressionPropertyChanged)));
            GWTextBox.FlashExpressionProperty = DependencyProperty.Register("FlashExpression", typeof(string), typeof(GWTextBox),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnFlashExpressionPropertyChanged)));

            // Defaults to false. IsFlashing has a private CLR setter, but any code holding the
            // public IsFlashingProperty identifier can still write it through SetValue.
            GWTextBox.IsFlashingProperty = DependencyProperty.Register("IsFlashing", typeof(bool), typeof(GWTextBox),
                new UIPropertyMetadata(false));

            // Makes WPF look up this control's default style under the key typeof(GWTextBox)
            // instead of using TextBox's, so a theme resource keyed by this type supplies its
            // template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GWTextBox),
                new FrameworkPropertyMetadata(typeof(GWTextBox)));
        }

        /// <summary>
        /// 状态表达式变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by all instances, so the owning control is
            // recovered from d. The as cast yields null for any other type, and the next check
            // skips that case.
            GWTextBox myControl = d as GWTextBox;
            // Acts only for a GWTextBox whose old and new values differ; a change from null to a
            // string counts as a change.
            if (myControl != null && e.NewValue != e.OldValue)
            {
                // The helper receives the control, the new expression text and the property
                // identifier. It runs before the engine is reloaded.
                GWControlStatic.BindingBrireraExpression(myControl, myControl.Expression, GWTextBox.ExpressionProperty);
                // Reloading the engine keeps it current after the first binding. Because IsAlarm
                // is bound to Expr.Result, re-evaluating is what lets a new Expression change the
                // alarm state without binding again. Before OnApplyTemplate, the result is
                // computed but nothing is bound to it yet.
                myControl.Expr.Expression = myControl.Expression;
                // Evaluate must follow the assignment above; calling it first would compute the
                // previous expression.
                myControl.Expr.Evaluate();
            }

        }
        /// <summary>
        /// 指示报警状态表达式字符串；在设备模版中支持%EquipNo%占位符
        /// </summary>
        [Description("状态表达式；在设备模版中支持%EquipNo%占位符。")]
        [Category("AlarmCenter Properties")]
        public string Expression
        {
            // This wrapper only forwards to GetValue and SetValue. XAML and bindings can call
            // SetValue directly and skip it, so reaction logic belongs in
            // OnExpressionPropertyChanged.
            get { return (string)GetValue(ExpressionProperty); }
            set { SetValue(ExpressionProperty, value); }
        }

        /// <summary>
        /// 指示报警状态表达式运算结果是否为真
        /// </summary>
        public bool IsAlarm
        {
            get { return (bool)GetValue(IsAlarmProperty); }
            // The private setter keeps outside code from assigning IsAlarm through the wrapper. In
            // this class its value comes only from the binding made in BindExpressionEval.
            private set { SetValue(IsAlarmProperty, value); }
        }
        /// <summary>
        /// 获取或设置状态表达式计算结果为假时的显示文字
        /// </summary>
        [Description("状态表达式结果为假时的文字。")]
        [Category("AlarmCenter Properties")]
        public string GWTextForFalse
        {
            get { return (string)GetValue(GWTextForFalseProperty); }
            set { SetValue(GWTextForFalseProperty, value); }
        }

        /// <summary>
        /// 获取或设置状态表达式计算结果为真时的显示文字
        /// </summary>
        [Description("状态表达式结果为真时的文字。")]
        [Category("AlarmCenter Properties")]
        public string GWTextForTrue
        {
            get { return (string)GetValue(GWTextForTrueProperty); }
            set { SetValue(GWTextForTrueProperty, value); }
        }

        /// <summary>
        /// 获取或设置状态表达式计算结果为真时控件前景色
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("报警时的前景色")]
        public Brush TrueForeground
        {
            // This wrapper reads and writes AlarmForegroundProperty. The next two brush wrappers
            // likewise use AlarmBackgroudProperty and AlarmBorderBrushProperty.
            get { return (Brush)GetValue(AlarmForegroundProperty); }
            set { SetValue(AlarmForegroundProperty, value); }
        }

        /// <summary>
        ///获取或设置状态表达式计算结果为真时控件背景画刷
        /// </summary>
        [Description("报警时的背景色")]
        [Category("AlarmCenter Properties")]
        public Brush TrueBackgroud
        {
            get { return (Brush)GetValue(AlarmBackgroudProperty); }
            set { SetValue(AlarmBackgroudProperty, value); }
        }

        /// <summary>
        ///获取或设置状态表达式计算结果为真时控件边框画刷
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("报警时的边框色")]
        public Brush TrueBorderBrush
        {
            get { return (Brush)GetValue(AlarmBorderBrushProperty); }
            set { SetValue(AlarmBorderBrushProperty, value); }
        }



        /// <summary>
        /// 隐藏表达式变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnHideExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Follows the same pattern as the status-expression callback, but no engine is loaded
            // here.
            GWTextBox myControl = d as GWTextBox;
            if (myControl != null && e.NewValue != e.OldValue)
            {
                // The text and identifier go to the same helper used for the status expression.
                GWControlStatic.BindingBrireraExpression(myControl, myControl.HideExpression, GWTextBox.HideExpressionProperty);
                // BindHideExpression receives only the control and HideExpr, not the expression
                // text itself.
                GWControlStatic.BindHideExpression(myControl, myControl.HideExpr);

            }

        }

        /// <summary>
        /// 获取或设置隐藏表达式字符串；在设备模版中支持%EquipNo%占位符
        /// </summary>
        [Description("控件隐藏表达式；在设备模版中支持%EquipNo%占位符。")]
        [Category("AlarmCenter Properties")]
        public string HideExpression
        {
            get { return (string)GetValue(HideExpressionProperty); }
            set { SetValue(HideExpressionProperty, value); }
        }

        /// <summary>
        /// 闪烁表达式变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnFlashExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWTextBox myControl = d as GWTextBox;
            // Same guard as the other expression callbacks: only a GWTextBox, and only when the
            // old and new values differ.
            if (myControl != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(myControl, myControl.FlashExpression, GWTextBox.FlashExpressionProperty);
                // Passes FlashExpr, the current flash text and IsFlashingProperty to the helper.
                // This is the only place this class hands IsFlashingProperty to other code.
                GWControlStatic.BindFlashExpression(myControl, myControl.FlashExpr, myControl.FlashExpression, GWTextBox.IsFlashingProperty);

            }
        }

        /// <summary>
        /// 获取或设置闪烁表达式；在设备模版中支持%EquipNo%占位符
        /// </summary>
        [Description("控件闪烁表达式；在设备模版中支持%EquipNo%占位符。")]
        [Category("AlarmCenter Properties")]
        public string FlashExpression
        {
            get { return (string)GetValue(FlashExpressionProperty); }
            set { SetValue(FlashExpressionProperty, value); }
        }

        /// <summary>
        /// 指示控件是否正在闪烁
        /// </summary>
        [Description("是否正在闪烁")]
        [Category("AlarmCenter Properties")]
        public bool IsFlashing
        {
            // Nothing in this class writes IsFlashing through the private setter.
            get { return (bool)GetValue(IsFlashingProperty); }
            private set { SetValue(IsFlashingProperty, value); }
        }
        /// <summary>
        /// 状态表达式解析引擎
        /// </summary>
        private ExpressionEval Expr;

        /// <summary>
        /// 隐藏条件表达式解析引擎
        /// </summary>
        private ExpressionEval HideExpr;

        /// <summary>
        /// 闪烁条件表达式解析引擎
        /// </summary>
        private ExpressionEval FlashExpr;

        /// <summary>
        /// 指示是否已经开始绑定报警信号表达式解析引擎的结果值
        /// </summary>
        bool hasBinded;
        /// <summary>
        /// 构造函数,初始化引擎
        /// </summary>
        public GWTextBox()
            : base()
        {
            // Each engine is given false while the control is hosted in a designer and true
            // otherwise.
            Expr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            // Makes the text box display-only: users can select the text but not edit it.
            this.IsReadOnly = true;
            // The hide and flash engines are created empty. Nothing in this class sets their
            // Expression; they are only passed to GWControlStatic helpers.
            HideExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            FlashExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
        }

        /// <summary>
        /// 重载以进行ExpressionEval的绑定工作
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base call must run first so the template is in place. BindExpressionEval then
            // runs on every template application but acts only the first time.
            base.OnApplyTemplate();
            BindExpressionEval();

        }

        /// <summary>
        /// 此函数将对ExpressionEval和本控件的Result属性的绑定关系
        /// 这样后面对报警信号状态表达式解析引擎的求值操作，即可驱动控件对象的报警效果
        /// </summary>
        private void BindExpressionEval()
        {
            // Guards against repeated OnApplyTemplate calls, such as after a template or style
            // change. The flag is never reset, so binding happens once per instance.
            if(hasBinded)
            {
                return;
            }
            hasBinded = true;
            // Reloads Expression here because a value set before the template was applied was
            // evaluated with nothing bound to it. Evaluating now puts the current result into
            // Result before IsAlarm reads it.
            Expr.Expression = Expression;            
            Expr.Evaluate();

            // By default this is a one-way binding from Expr.Result to IsAlarm. IsAlarm follows
            // later results only as far as ExpressionEval reports changes to Result. Assigning
            // IsAlarm locally afterwards would replace the binding.
            Binding bind = new Binding("Result");
            // The source is the engine object itself, not the DataContext, so the binding does not
            // depend on the data context the control sits in.
            bind.Source = Expr;
            this.SetBinding(IsAlarmProperty, bind);
        }
    }

    /// <summary>
    /// 代表“WPF控件名称空间下，AlarmCenter Properties分类下，继承自Button的，实现IGWControl接口的GWButton接口”
    /// </summary>
    [Description("用于绘制控制按钮。")]
    [Category("AlarmCenter Properties")]
    public class GWButton : Button, IGWControl
    {
        /// <summary>
        /// 状态表达式依赖属性
        /// </summary>
        public static readonly DependencyProperty StateExpressionProperty;
        /// <summary>
        ///表达式解析结果依赖属性
        /// </summary>
        public static readonly DependencyProperty GWStateProperty;

        /// <summary>
        /// 当按钮状态为真时执行的命令依赖属性
        /// </summary>
        public static readonly DependencyProperty ClickCmdProperty;

        /// <summary>
        /// 当按钮状态为假时执行的命令依赖属性
        /// </summary>
        public static readonly DependencyProperty ClickCmdForFalseProperty;

        /// <summary>
        /// 当按钮状态为真时，显示的内容依赖属性
        /// </summary>
        public static readonly DependencyProperty ContentForTrueProperty;

        /// <summary>
        /// 当按钮状态为假时，现实的内容依赖属性
        /// </summary>
        public static readonly DependencyProperty ContentForFalseProperty;

        /// <summary>
        /// 当按钮状态为真时，显示的背景画刷依赖属性
        /// </summary>
        public static readonly DependencyProperty BackgroundForTrueProperty;

        /// <summary>
        /// 当按钮状态为假时，显示的背景画刷依赖属性
        /// </summary>
        public static readonly DependencyProperty BackgroundForFalseProperty;

        /// <summary>
        /// 当按钮状态为真时，显示的前景画刷依赖属性
        /// </summary>
        public static readonly DependencyProperty ForegroundForTrueProperty;

        /// <summary>
        /// 当按钮状态为假时，显示的前景画刷依赖属性
        /// </summary>
        public static readonly DependencyProperty ForegroundForFalseProperty;

        /// <summary>
        /// 执行操作前弹出确认对话框依赖属性
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("设置操作前是否要弹出确认对话框，默认为是")]
        public static readonly DependencyProperty IsConfirmSetProperty;

        /// <summary>
        /// 执行操作后弹出操作结果对话框依赖属性
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("操作进行后是否要弹出执行结果对话框，默认为不弹出")]
        public static readonly DependencyProperty IsSetAnswerProperty;

        /// <summary>
        /// 控件样式依赖属性
        /// </summary>
        [Description("按钮样式，默认为Normal普通按钮样式；EmptyStyle表示为空容器按钮，用于包含其它任何控件，实现按钮功能。")]
        [Category("AlarmCenter 样式属性")]
        public static readonly DependencyProperty GWButtonStyleProperty;

        /// <summary>
        /// 隐藏表达式依赖属性
        /// </summary>
        public static readonly DependencyProperty HideExpressionProperty;

        /// <summary>
        /// 闪烁依赖属性
        /// </summary>
        public static readonly DependencyProperty FlashExpressionProperty;

        /// <summary>
        /// 正在闪烁依赖属性
        /// </summary>
        public static readonly DependencyProperty IsFlashingProperty;
        /// <summary>
        /// 按钮命令
        /// </summary>
        private string btncommand;
        /// <summary>
        /// 按钮数据
        /// </summary>
        private string btndata;
        /// <summary>
        /// 按钮类型
        /// </summary>
        private string btntype;
        /// <summary>
        /// 提示类型
        /// </summary>
        private string btntooltip;
        /// <summary>
        /// 备注
        /// </summary>
        private string remark;
        /// <summary>
        /// 表达式解析引擎
        /// </summary>
        private ExpressionEval Expr;
        /// <summary>
        /// 指示是否已经绑定
        /// </summary>
        private bool hasBinded;
        /// <summary>
        /// 状态表达式解析引擎
        /// </summary>
        private ExpressionEval StateExpr;

        /// <summary>
        /// 隐藏条件表达式解析引擎
        /// </summary>
        private ExpressionEval HideExpr;

        /// <summary>
        /// 闪烁条件表达式解析引擎
        /// </summary>
        private ExpressionEval FlashExpr;
        /// <summary>
        /// 获取或设置按钮命令
        /// </summary>
        public string BtnCommand
        {
            // BtnCommand and BtnData are plain field-backed CLR properties, not dependency
            // properties. They cannot be bound or styled and raise no change notification.
            get
            {
                return this.btncommand;
            }
            set
            {
                this.btncommand = value;
            }
        }

        /// <summary>
        /// 获取或设置按钮数据
        /// </summary>
        public string BtnData
        {
            get
            {
                return this.btndata;
            }
            set
            {
                this.btndata = value;
            }
        }

        /// <summary>
        /// Registers GWButton's dependency properties once per type. StateExpression, GWState,
        /// ClickCmd, ClickCmdForFalse, GWButtonStyle, HideExpression and FlashExpression have
        /// callbacks. The content, brush and dialog properties are read only when ApplyButtonStates
        /// runs or a click happens.
        /// </summary>
        static GWButton()
        {
            GWButton.StateExpressionProperty = DependencyProperty.Register(
                  "StateExpression",
                  typeof(string),
                  typeof(GWButton),
                  new UIPropertyMetadata(new PropertyChangedCallback(GWButton.OnStateExpressionPropertyChanged)));
            // GWState defaults to true, so until a binding changes it, a click runs ClickCmd.
            // Later changes call ApplyButtonStates through the callback, which does not run for
            // the initial default.
            GWButton.GWStateProperty = DependencyProperty.Register(
                "GWState",
                typeof(bool),
                typeof(GWButton),
                new UIPropertyMetadata(true, new PropertyChangedCallback(GWButton.OnGWStatePropertyChanged)));

            // ClickCmd and ClickCmdForFalse both default to null. Their callbacks run on every
            // assignment without comparing old and new values.
            GWButton.ClickCmdProperty = DependencyProperty.Register("ClickCmd",
                 typeof(string),
                typeof(GWButton),
                 new UIPropertyMetadata(null, new PropertyChangedCallback(OnClickCmdPropertyChanged)));
            GWButton.ClickCmdForFalseProperty = DependencyProperty.Register("ClickCmdForFalse",
           typeof(string),
          typeof(GWButton),
           new UIPropertyMetadata(null, new PropertyChangedCallback(OnClickCmdForFalsePropertyChanged)));

            // The content defaults are String.Empty, not null. With a StateExpression set and
            // these left alone, the button's Content becomes an empty string.
            GWButton.ContentForTrueProperty = DependencyProperty.Register(
                "ContentForTrue",
                typeof(object),
                typeof(GWButton),
                new FrameworkPropertyMetadata(String.Empty));
            GWButton.ContentForFalseProperty = DependencyProperty.Register(
                "ContentForFalse",
                typeof(object),
                typeof(GWButton),
                new FrameworkPropertyMetadata(String.Empty));

            // The four brush properties default to null. ApplyButtonStates assigns them as local
            // values, so an unset brush writes a local null that takes precedence over a
            // Background or Foreground from a style.
            GWButton.BackgroundForTrueProperty = DependencyProperty.Register(
                "BackgroundForTrue",
                typeof(Brush),
                typeof(GWButton),
                new UIPropertyMetadata());
            GWButton.BackgroundForFalseProperty = DependencyProperty.Register(
                "BackgroundForFalse",
                typeof(Brush),
                typeof(GWButton),
                new UIPropertyMetadata());

            GWButton.ForegroundForTrueProperty = DependencyProperty.Register(
                "ForegroundForTrue",
                typeof(Brush),
                typeof(GWButton),
                new UIPropertyMetadata());
            GWButton.ForegroundForFalseProperty = DependencyProperty.Register(
                "ForegroundForFalse",
                typeof(Brush),
                typeof(GWButton),
                new UIPropertyMetadata());

            // IsConfirmSet defaults to true and IsSetAnswer to false. Both are read on each click
            // and passed unchanged to ExecuteClickCmd.
            GWButton.IsConfirmSetProperty = DependencyProperty.Register(
                "IsConfirmSet",
                typeof(bool),
                typeof(GWButton),
                new UIPropertyMetadata(true));
            GWButton.IsSetAnswerProperty = DependencyProperty.Register(
                "IsSetAnswer",
                typeof(bool),
                typeof(GWButton),
                new UIPropertyMetadata(false));

            // The NormalStyle default does not invoke OnGWButtonStyleChanged, because callbacks
            // fire only on changes. The Style is touched only after GWButtonStyle is actually set.
            GWButton.GWButtonStyleProperty = DependencyProperty.Register("GWButtonStyle",
                typeof(GWButtonStyle), typeof(GWButton), new FrameworkPropertyMetadata(GWButtonStyle.NormalStyle,
                    new PropertyChangedCallback(GWButton.OnGWButtonStyleChanged)));

            // Registered the same way as GWTextBox's hide and flash properties, with null defaults
            // and change callbacks.
            GWButton.HideExpressionProperty = DependencyProperty.Register("HideExpression", typeof(string), typeof(GWButton),
                new UIPropertyMetadata(new PropertyChangedCallback(OnHideExpressionPropertyChanged)));
            GWButton.FlashExpressionProperty = DependencyProperty.Register("FlashExpression", typeof(string), typeof(GWButton),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnFlashExpressionPropertyChanged)));

            GWButton.IsFlashingProperty = DependencyProperty.Register("IsFlashing", typeof(bool), typeof(GWButton),
                new UIPropertyMetadata(false));

            // The default style is looked up under typeof(GWButton) rather than Button's key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(GWButton),
                new FrameworkPropertyMetadata(typeof(GWButton)));
        }

        /// <summary>
        /// 表达式变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnStateExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWButton myControl = d as GWButton;
            // Acts only for a GWButton whose new value differs from the old one.
            if (myControl != null && e.NewValue != e.OldValue)
            {
                // The text and identifier go to the helper first; then StateExpr is reloaded and
                // re-evaluated.
                GWControlStatic.BindingBrireraExpression(myControl, myControl.StateExpression, GWButton.StateExpressionProperty);

                // Once BindStateExpression has bound GWState to StateExpr.Result, this
                // re-evaluation is what moves GWState and, through its callback, the button's
                // appearance.
                myControl.StateExpr.Expression = myControl.StateExpression;
                myControl.StateExpr.Evaluate();

            }


        }
        /// <summary>
        /// 状态表达式，如果不为空，则当其结果为“真”或“假”时，可以配置按钮显示不同的样子和执行不同的命令；默认为空，
        /// 则其它新增的与状态表达式结果有关的属性均不起作用；在设备模版中支持%EquipNo%占位符
        /// </summary>
        [Description("状态表达式，如果不为空，则当其结果为“真”或“假”时，可以配置按钮显示不同的样子和执行不同的命令；默认为空，则其它新增的与状态表达式结果有关的属性均不起作用；在设备模版中支持%EquipNo%占位符。")]
        [Category("AlarmCenter Properties")]
        public string StateExpression
        {
            get { return (string)GetValue(StateExpressionProperty); }
            set { SetValue(StateExpressionProperty, value); }
        }



        /// <summary>
        /// 表达式解析结果变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnGWStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs whenever GWState changes, whether through the binding or a direct set, and
            // redraws the button through ApplyButtonStates.
            GWButton myControl = d as GWButton;
            if (myControl != null && e.NewValue != e.OldValue)
            {
                myControl.ApplyButtonStates();
            }
        }

        #region 表达式属性

        /// <summary>
        /// 指示表达式解析结果是否为真
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("按钮的状态表达式的结果，为真或假。")]
        internal bool GWState
        {
            // Internal: any code in this assembly can set GWState, and doing so would replace the
            // binding to StateExpr.Result.
            get { return (bool)GetValue(GWStateProperty); }
            set { SetValue(GWStateProperty, value); }
        }

        /// <summary>
        /// 当状态表达式结果为真时单击按钮触发的操作命令变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnClickCmdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Unlike the expression callbacks, this one does not compare old and new values, so
            // every assignment reaches the helper.
            GWButton myControl = d as GWButton;
            if (myControl != null)
            {
                // Only the text and identifier go to the helper; the command itself runs only on a
                // click.
                GWControlStatic.BindingBrireraExpression(myControl, myControl.ClickCmd, GWButton.ClickCmdProperty);

            }
        }
        /// <summary>
        /// 单击按钮时触发的操作命令，当状态表达式解析结果为“真”时执行此操作命令
        /// 在设备模版中支持%EquipNo%占位符
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("当状态表达式为空，或者状态表达式结果为“真”时，单击按钮执行的命令；例如S:1,1+2,1；在设备模版中支持%EquipNo%占位符。")]
        public string ClickCmd
        {
            get { return (string)GetValue(ClickCmdProperty); }
            set { SetValue(ClickCmdProperty, value); }
        }

        /// <summary>
        /// 当状态表达式结果为假时单击按钮触发的操作命令变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnClickCmdForFalsePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWButton myControl = d as GWButton;
            if (myControl != null)
            {
                // Mirrors OnClickCmdPropertyChanged for the command used when GWState is false.
                GWControlStatic.BindingBrireraExpression(myControl, myControl.ClickCmdForFalse, GWButton.ClickCmdForFalseProperty);

            }
        }
        /// <summary>
        /// 单击按钮时触发的操作命令，当状态表达式解析结果为“假”时执行此操作命令；
        /// 如果状态表达式属性为空，则该属性不起作用；在设备模版中支持%EquipNo%占位符
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("当状态表达式非空，并且状态表达式结果为“假”时，单击按钮执行的命令; 如果状态表达式为空，则该属性不起作用；在设备模版中支持%EquipNo%占位符。")]
        public string ClickCmdForFalse
        {
            get { return (string)GetValue(ClickCmdForFalseProperty); }
            set { SetValue(ClickCmdForFalseProperty, value); }
        }

        /// <summary>
        /// 当状态表达式解析结果为“真”时，按钮显示的内容
        /// </summary>
        [Description("如果使用了状态表达式，状态表达式的结果为真时按钮的显示内容。")]
        [Category("AlarmCenter Properties")]
        public object ContentForTrue
        {
            // Typed as object so any content can be shown. The value is assigned to Content as is
            // in ApplyButtonStates.
            get { return GetValue(ContentForTrueProperty); }
            set { SetValue(ContentForTrueProperty, value); }
        }

        /// <summary>
        /// 当状态表达式解析结果为“假”时，按钮显示的内容
        /// </summary>
        [Description("如果使用了状态表达式，状态表达式的结果为假时，按钮的显示内容。")]
        [Category("AlarmCenter Properties")]
        public object ContentForFalse
        {
            get { return GetValue(ContentForFalseProperty); }
            set { SetValue(ContentForFalseProperty, value); }
        }

        /// <summary>
        /// 当状态表达式解析结果为“真”时，按钮背景画刷
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("如果使用了状态表达式，状态表达式的结果为真时，按钮的背景画刷。")]
        public Brush BackgroundForTrue
        {
            get { return (Brush)GetValue(BackgroundForTrueProperty); }
            set { SetValue(BackgroundForTrueProperty, value); }
        }

        /// <summary>
        /// 当状态表达式解析结果为“假”时，按钮背景画刷
        /// </summary>
        [Description("如果使用了状态表达式，状态表达式的结果为假时，按钮的背景画刷。")]
        [Category("AlarmCenter Properties")]
        public Brush BackgroundForFalse
        {
            get { return (Brush)GetValue(BackgroundForFalseProperty); }
            set { SetValue(BackgroundForFalseProperty, value); }
        }

        /// <summary>
        /// 当状态表达式解析结果为“真”时，按钮前景画刷
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("如果使用了状态表达式，状态表达式的结果为真时，按钮的前景画刷。")]
        public Brush ForegroundForTrue
        {
            get { return (Brush)GetValue(ForegroundForTrueProperty); }
            set { SetValue(ForegroundForTrueProperty, value); }
        }

        /// <summary>
        /// 当状态表达式解析结果为“假”时，按钮前景画刷
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("如果使用了状态表达式，状态表达式的结果为假时，按钮的前景画刷。")]
        public Brush ForegroundForFalse
        {
            get { return (Brush)GetValue(ForegroundForFalseProperty); }
            set { SetValue(ForegroundForFalseProperty, value); }
        }

        /// <summary>
        /// 控制点击控件时执行操作前是否弹出确认对话框；true表示弹出确认对话框；false表示不弹出确认对话框
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("设置操作前是否要弹出确认对话框，默认为是。")]
        public bool IsConfirmSet
        {
            get { return (bool)GetValue(IsConfirmSetProperty); }
            set { SetValue(IsConfirmSetProperty, value); }
        }

        /// <summary>
        /// 控制点击控件时执行操作后是否弹出执行结果的对话框；true表示弹出对话框；false表示不弹出对话框
        /// </summary>
        [Category("AlarmCenter Properties")]
        [Description("操作进行后是否要弹出执行结果对话框，默认为不弹出。")]
        public bool IsSetAnswer
        {
            get { return (bool)GetValue(IsSetAnswerProperty); }
            set { SetValue(IsSetAnswerProperty, value); }
        }


        /// <summary>
        /// 控件样式变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnGWButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every GWButtonStyle change. The as cast filters out other DependencyObject
            // types.
            GWButton myControl = d as GWButton;
            if (myControl != null)
            {
                //如果用户设置了为空容器按钮控件，那么先设置空按钮容器的样式
                if (myControl.GWButtonStyle == GWButtonStyle.EmptyStyle)
                {
                    // The resource is cast with as, so anything that is not a Style becomes null.
                    // That null clears Style just like the NormalStyle branch.
                    Style emptyStyle = GWControlStatic.GWControlStyleResources["GWButtonEmptyStyle"] as Style;
                    myControl.Style = emptyStyle;
                }
                else
                {
                    // Clearing the local Style lets the default style chosen by DefaultStyleKey
                    // apply again. Any Style set locally by other code is discarded too.
                    myControl.Style = null;
                }
            }

        }

        /// <summary>
        /// 按钮样式，默认为Normal普通按钮样式；EmptyStyle表示为空容器按钮，用于包含其它任何控件，实现按钮功能。
        /// </summary>
        [Description("按钮样式，默认为Normal普通按钮样式；EmptyStyle表示为空容器按钮，用于包含其它任何控件，实现按钮功能。")]
        [Category("AlarmCenter 样式属性")]
        public GWButtonStyle GWButtonStyle
        {
            get { return (GWButtonStyle)GetValue(GWButtonStyleProperty); }
            set { SetValue(GWButtonStyleProperty, value); }
        }


        /// <summary>
        /// 隐藏表达式变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnHideExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWButton myControl = d as GWButton;
            // Same guard as the state-expression callback.
            if (myControl != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(myControl, myControl.HideExpression, GWButton.HideExpressionProperty);
                // As in GWTextBox, the helper receives only the control and HideExpr.
                GWControlStatic.BindHideExpression(myControl, myControl.HideExpr);

            }

        }

        /// <summary>
        /// 获取或设置隐藏表达式字符串；在设备模版中支持%EquipNo%占位符
        /// </summary>
        /// <value>隐藏表达式</value>
        [Description("控件隐藏表达式；在设备模版中支持%EquipNo%占位符。")]
        [Category("AlarmCenter Properties")]
        public string HideExpression
        {
            get { return (string)GetValue(HideExpressionProperty); }
            set { SetValue(HideExpressionProperty, value); }
        }


        /// <summary>
        /// 闪烁表达式变化时的响应函数
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnFlashExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWButton myControl = d as GWButton;
            if (myControl != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(myControl, myControl.FlashExpression, GWButton.FlashExpressionProperty);
                // Passes FlashExpr, the flash text and IsFlashingProperty to the helper. This is
                // the only place this class hands IsFlashingProperty to other code.
                GWControlStatic.BindFlashExpression(myControl, myControl.FlashExpr, myControl.FlashExpression, GWButton.IsFlashingProperty);
            }
        }

        /// <summary>
        /// 获取或设置闪烁表达式字符串；在设备模版中支持%EquipNo%占位符
        /// </summary>
        /// <value>闪烁表达式</value>
        [Description("控件闪烁表达式；在设备模版中支持%EquipNo%占位符。")]
        [Category("AlarmCenter Properties")]
        public string FlashExpression
        {
            get { return (string)GetValue(FlashExpressionProperty); }
            set { SetValue(FlashExpressionProperty, value); }
        }

        /// <summary>
        /// 指示控件是否正在闪烁
        /// </summary>
        [Description("是否正在闪烁")]
        [Category("AlarmCenter Properties")]
        public bool IsFlashing
        {
            get { return (bool)GetValue(IsFlashingProperty); }
            private set { SetValue(IsFlashingProperty, value); }
        }
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public GWButton()
            : base()
        {
            // StateExpr drives GWState. HideExpr and FlashExpr are only passed to GWControlStatic
            // helpers. All three receive the same design-mode flag.
            StateExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            HideExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            FlashExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            // The click handler is attached once per instance in the constructor, so a click runs
            // a command whether or not a template has been applied.
            this.Click += new RoutedEventHandler(GWButton_Click);
        }

        /// <summary>
        /// 重载以进行ExpressionEval的绑定工作
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Unlike GWTextBox, there is no once-only guard here. Each template application
            // reloads StateExpr, re-evaluates it, replaces the GWState binding and reapplies the
            // appearance.
            base.OnApplyTemplate();
            BindStateExpression();
            // Called directly because the bound result may equal GWState's current value. In that
            // case the change callback would not fire, and the true/false appearance would never
            // be applied.
            ApplyButtonStates();
        }

        /// <summary>
        /// 根据状态表达式的结果值改变按钮的显示外观
        /// </summary>
        private void ApplyButtonStates()
        {
            // With a null, empty or whitespace StateExpression, the button keeps its normally set
            // Content, Background and Foreground, and the true/false properties are ignored.
            if (string.IsNullOrWhiteSpace(StateExpression))
            {
                return;
            }
            // Example: with a StateExpression set and GWState true, Content becomes ContentForTrue
            // and both brushes switch to their ForTrue values. With GWState false, the three
            // ForFalse values are used instead.
            if (GWState)
            {
                this.Content = ContentForTrue;
                this.Background = BackgroundForTrue;
                this.Foreground = ForegroundForTrue;
            }
            else
            {
                this.Content = ContentForFalse;
                this.Background = BackgroundForFalse;
                this.Foreground = ForegroundForFalse;
            }
        }

        /// <summary>
        /// 此函数将对ExpressionEval和本控件的Result属性的绑定关系
        /// 这样后面对解析引擎的求值操作，即可获取表达式解析结果
        /// </summary>
        private void BindStateExpression()
        {
            // Loads and evaluates before binding, so GWState picks up the current result as soon
            // as SetBinding takes effect. An empty StateExpression is still loaded and bound.
            StateExpr.Expression = StateExpression;
            StateExpr.Evaluate();

            // Binds StateExpr.Result to GWState, replacing any earlier binding or local value each
            // time this runs.
            Binding bind = new Binding("Result");
            bind.Source = StateExpr;
            this.SetBinding(GWStateProperty, bind);
        }
        /// <summary>
        /// 单击按钮执行操作命令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GWButton_Click(object sender, RoutedEventArgs e)
        {

            // GWState is read at click time, so the command follows the latest bound result; while
            // GWState keeps its default of true, ClickCmd runs. Example: GWState false with
            // default flags runs ClickCmdForFalse with IsConfirmSet true and IsSetAnswer false.
            if (this.GWState)
            {
                // The raw command string goes to ExecuteClickCmd together with both dialog flags;
                // a null ClickCmd is passed through as is.
                GWControlStatic.ExecuteClickCmd(ClickCmd, IsConfirmSet, IsSetAnswer);
            }
            else
            {
                GWControlStatic.ExecuteClickCmd(ClickCmdForFalse, IsConfirmSet, IsSetAnswer);
            }
        }
    }

    /// <summary>
    /// 按钮样式：NormalStyle为普通按钮；EmptyStyle为空容器按钮，用于包含其它任何控件。
    /// </summary>
    public enum GWButtonStyle
    {
        /// <summary>
        /// As the first member, NormalStyle has the value 0 and is the enum's default, matching
        /// GWButtonStyleProperty's registered default.
        /// </summary>
        NormalStyle,
        /// <summary>
        /// The only value that OnGWButtonStyleChanged maps to the GWButtonEmptyStyle resource; any
        /// other value clears Style.
        /// </summary>
        EmptyStyle
    }
}
