/*
 * A WPF radio button that shows images and turns string expressions and point references into
 * alarm, hide, flash and asset-maintenance state. Each expression property has a change callback
 * that first hands the text to GWControlStatic.BindingBrireraExpression and then rebinds. The
 * alarm text goes into the alarmExpr evaluator, whose Result is bound to IsAlarm, and every
 * IsAlarm change picks the tooltip through ApplyButtonStates. A click runs ClickCmd or
 * ClickCmdForFalse, chosen by IsAlarm. OnApplyTemplate wires up the template's ZiChan button and
 * fills in CheckedImage. The converters at the end turn alarm, checked and flash flags into
 * Visibility values for bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using AlarmCenter.Core;
using AlarmCenter.DataCenter;

namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// 用于绘制图片单选按钮。
    /// </summary>
    [Description("用于绘制图片单选按钮。"), Category("AlarmCenter Properties")]
    public class ImageRadioButton : RadioButton, IGWControl
    {
        #region 依赖属性
        /// <summary>
        /// 标识Image依赖属性。
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageRadioButton), new UIPropertyMetadata(null));

        /// <summary>
        /// 标识CheckedImage依赖属性。
        /// </summary>
        public static readonly DependencyProperty CheckedImageProperty =
            DependencyProperty.Register("CheckedImage", typeof(ImageSource), typeof(ImageRadioButton), new UIPropertyMetadata(null));

        /// <summary>
        /// 标识AlarmImage依赖属性。
        /// </summary>
        public static readonly DependencyProperty AlarmImageProperty =
            DependencyProperty.Register("AlarmImage", typeof(ImageSource), typeof(ImageRadioButton), new UIPropertyMetadata(null));

        /// <summary>
        /// 标识Key依赖属性。
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(string), typeof(ImageRadioButton), new UIPropertyMetadata(null));

        /// <summary>
        /// 标识AlarmExpression依赖属性。
        /// </summary>
        public static readonly DependencyProperty AlarmExpressionProperty =
            DependencyProperty.Register("AlarmExpression", typeof(string), typeof(ImageRadioButton),
                new UIPropertyMetadata(null, OnAlarmExpressionPropertyChanged));

        /// <summary>
        /// 标识IsAlarm依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsAlarmProperty =
            DependencyProperty.Register("IsAlarm", typeof(bool), typeof(ImageRadioButton),
                new UIPropertyMetadata(false, OnIsAlarmPropertyChanged));

        /// <summary>
        /// 标识IsAlarmFlash依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsAlarmFlashProperty =
            DependencyProperty.Register("IsAlarmFlash", typeof(bool), typeof(ImageRadioButton), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// 标识AlarmStyle依赖属性。
        /// </summary>
        public static readonly DependencyProperty AlarmStyleProperty =
            DependencyProperty.Register("AlarmStyle", typeof(Style2Alarm), typeof(ImageRadioButton), new UIPropertyMetadata(Style2Alarm.Style1));

        /// <summary>
        /// 标识ClickCmd依赖属性。
        /// </summary>
        public static readonly DependencyProperty ClickCmdProperty =
            DependencyProperty.Register("ClickCmd", typeof(string), typeof(ImageRadioButton),
                new UIPropertyMetadata(null, OnClickCmdPropertyChanged));

        /// <summary>
        /// 标识ClickCmdForFalse依赖属性。
        /// </summary>
        public static readonly DependencyProperty ClickCmdForFalseProperty =
            DependencyProperty.Register("ClickCmdForFalse", typeof(string), typeof(ImageRadioButton),
                new UIPropertyMetadata(null, OnClickCmdForFalsePropertyChanged));

        /// <summary>
        /// 标识ToolTipForTrue依赖属性。
        /// </summary>
        public static readonly DependencyProperty ToolTipForTrueProperty =
            DependencyProperty.Register("ToolTipForTrue", typeof(object), typeof(ImageRadioButton), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// 标识ToolTipForFalse依赖属性。
        /// </summary>
        public static readonly DependencyProperty ToolTipForFalseProperty =
            DependencyProperty.Register("ToolTipForFalse", typeof(object), typeof(ImageRadioButton), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// 标识IsConfirmSet依赖属性。
        /// </summary>
        [Description("设置操作前是否要弹出确认对话框，默认为是。"), Category("AlarmCenter Properties")]
        public static readonly DependencyProperty IsConfirmSetProperty =
            DependencyProperty.Register("IsConfirmSet", typeof(bool), typeof(ImageRadioButton), new UIPropertyMetadata(true));

        /// <summary>
        /// 标识IsSetAnswer依赖属性。
        /// </summary>
        [Description("操作进行后是否要弹出执行结果对话框，默认为不弹出"), Category("AlarmCenter Properties")]
        public static readonly DependencyProperty IsSetAnswerProperty =
            DependencyProperty.Register("IsSetAnswer", typeof(bool), typeof(ImageRadioButton), new UIPropertyMetadata(false));

        /// <summary>
        /// 标识HideExpression依赖属性。
        /// </summary>
        public static readonly DependencyProperty HideExpressionProperty =
            DependencyProperty.Register("HideExpression", typeof(string), typeof(ImageRadioButton),
            new UIPropertyMetadata(null, OnHideExpressionPropertyChanged));

        /// <summary>
        /// 标识FlashExpression依赖属性。
        /// </summary>
        public static readonly DependencyProperty FlashExpressionProperty =
            DependencyProperty.Register("FlashExpression", typeof(string), typeof(ImageRadioButton),
                new FrameworkPropertyMetadata(null, OnFlashExpressionPropertyChanged));

        /// <summary>
        /// 标识IsFlashing依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsFlashingProperty =
            DependencyProperty.Register("IsFlashing", typeof(bool), typeof(ImageRadioButton),
                new UIPropertyMetadata(false, OnIsFlashingPropertyChanged));


        /// <summary>
        /// 标识ZiChanID依赖属性。
        /// </summary>
        public static readonly DependencyProperty ZiChanIDProperty =
            DependencyProperty.Register("ZiChanID", typeof(string), typeof(ImageRadioButton),
            new UIPropertyMetadata(null, OnZiChanIDPropertyChanged));


        /// <summary>
        /// 标识ZiChanWeiHu依赖属性。
        /// </summary>
        public static readonly DependencyProperty ZiChanWeiHuProperty =
            DependencyProperty.Register("ZiChanWeiHu", typeof(bool), typeof(ImageRadioButton),
                new UIPropertyMetadata(false));


        /// <summary>
        /// 标识IsZiChanVisible依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsZiChanVisibleProperty =
            DependencyProperty.Register("IsZiChanVisible", typeof(bool), typeof(ImageRadioButton),
            new UIPropertyMetadata(false)
            );

        /// <summary>
        /// 标识InfoConfigString依赖属性。
        /// </summary>
        public static readonly DependencyProperty InfoConfigStringProperty =
            DependencyProperty.Register("InfoConfigString", typeof(string), typeof(ImageRadioButton),
            new UIPropertyMetadata(null, OnInfoConfigStringPropertyChanged));

        /// <summary>
        /// 标识EquipType依赖属性。
        /// </summary>
        public static readonly DependencyProperty EquipTypeProperty =
            DependencyProperty.Register("EquipType", typeof(EquipType), typeof(ImageRadioButton), new UIPropertyMetadata(EquipType.NULL));
        #endregion

        #region CLR属性
        /// <summary>
        /// 通常状态显示的图片。
        /// </summary>
        [Description("通常状态显示的图片。"), Category("AlarmCenter Properties")]
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// 选中状态显示的图片；如果未进行配置则默认为Image一样的图片。
        /// </summary>
        [Description("选中状态显示的图片；如果未进行配置则默认为Image一样的图片。"), Category("AlarmCenter Properties")]
        public ImageSource CheckedImage
        {
            get { return (ImageSource)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        /// <summary>
        /// 报警状态显示的图片。
        /// </summary>
        [Description("报警状态显示的图片。"), Category("AlarmCenter Properties")]
        public ImageSource AlarmImage
        {
            get { return (ImageSource)GetValue(AlarmImageProperty); }
            set { SetValue(AlarmImageProperty, value); }
        }

        /// <summary>
        /// 老属性，现在不使用了。
        /// </summary>
        [Description("老属性，现在不使用了。"), Category("AlarmCenter Properties")]
        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        /// <summary>
        /// 报警表达式；在设备模版中支持%EquipNo%占位符。
        /// </summary>
        [Description("报警表达式；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter Properties")]
        public string AlarmExpression
        {
            get { return (string)GetValue(AlarmExpressionProperty); }
            set { SetValue(AlarmExpressionProperty, value); }
        }
        /// <summary>
        /// The order matters: the text goes through BindingBrireraExpression first, and
        /// BindAlarmExpression then reads AlarmExpression again, so it evaluates the property as it
        /// stands after that call.
        /// </summary>
        private static void OnAlarmExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButton imgrbtn = d as ImageRadioButton;
            if (imgrbtn != null)
            {
                if (e.NewValue != e.OldValue)
                {
                    GWControlStatic.BindingBrireraExpression(imgrbtn, imgrbtn.AlarmExpression, AlarmExpressionProperty);
                    imgrbtn.BindAlarmExpression();
                }
            }
        }

        /// <summary>
        /// 是否正处于报警状态
        /// </summary>
        [Description("是否正处于报警状态"), Category("AlarmCenter Properties")]
        public bool IsAlarm
        {
            get { return (bool)GetValue(IsAlarmProperty); }
            private set { SetValue(IsAlarmProperty, value); }
        }
        /// <summary>
        /// Runs for every IsAlarm change, whether it comes from the alarmExpr binding or from a
        /// point multibinding, so the tooltip follows the state.
        /// </summary>
        private static void OnIsAlarmPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButton imgrbtn = d as ImageRadioButton;
            if (imgrbtn != null)
                imgrbtn.ApplyButtonStates();
        }

        /// <summary>
        /// 报警状态为真时，是否闪烁;默认报警时闪烁。
        /// </summary>
        [Description("报警状态为真时，是否闪烁;默认报警时闪烁。"), Category("AlarmCenter Properties")]
        public bool IsAlarmFlash
        {
            get { return (bool)GetValue(IsAlarmFlashProperty); }
            set { SetValue(IsAlarmFlashProperty, value); }
        }

        /// <summary>
        /// Style1为正常和报警图片交替闪烁；Style2为仅报警图片闪烁。
        /// </summary>
        [Description("Style1为正常和报警图片交替闪烁；Style2为仅报警图片闪烁。"), Category("AlarmCenter Properties")]
        public Style2Alarm AlarmStyle
        {
            get { return (Style2Alarm)GetValue(AlarmStyleProperty); }
            set { SetValue(AlarmStyleProperty, value); }
        }

        /// <summary>
        /// 单击操作字符串，可导航至页面L:page、查看视频V:203,1、控制操作S:1,1+2,1；在设备模版中支持%EquipNo%占位符。
        /// </summary>
        [Description("单击操作字符串，可导航至页面L:page、查看视频V:203,1、控制操作S:1,1+2,1；在设备模版中支持%EquipNo%占位符。"),
        Category("AlarmCenter Properties")]
        public string ClickCmd
        {
            get { return (string)GetValue(ClickCmdProperty); }
            set { SetValue(ClickCmdProperty, value); }
        }
        /// <summary>
        /// Nothing is rebound here because ImageRadioButton_Click reads ClickCmd at click time.
        /// </summary>
        private static void OnClickCmdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButton imgrbtn = d as ImageRadioButton;
            if (imgrbtn != null)
            {
                GWControlStatic.BindingBrireraExpression(imgrbtn, imgrbtn.ClickCmd, ClickCmdProperty);
            }
        }

        /// <summary>
        /// 当报警表达式为假时，如果本属性不为空，则执行本属性命令，若为空，则仍执行ClickCmd命令；在设备模版中支持%EquipNo%占位符。
        /// </summary>
        [Description("当报警表达式为假时，如果本属性不为空，则执行本属性命令，若为空，则仍执行ClickCmd命令；在设备模版中支持%EquipNo%占位符。"),
        Category("AlarmCenter Properties")]
        public string ClickCmdForFalse
        {
            get { return (string)GetValue(ClickCmdForFalseProperty); }
            set { SetValue(ClickCmdForFalseProperty, value); }
        }
        private static void OnClickCmdForFalsePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButton imgrbtn = d as ImageRadioButton;
            if (imgrbtn != null)
            {
                GWControlStatic.BindingBrireraExpression(imgrbtn, imgrbtn.ClickCmdForFalse, ClickCmdForFalseProperty);
            }
        }

        /// <summary>
        /// 报警表达式结果为“真”时，控件的鼠标提示内容。
        /// </summary>
        [Description("报警表达式结果为“真”时，控件的鼠标提示内容。"), Category("AlarmCenter Properties")]
        public object ToolTipForTrue
        {
            get { return GetValue(ToolTipForTrueProperty); }
            set { SetValue(ToolTipForTrueProperty, value); }
        }

        /// <summary>
        /// 报警表达式结果为“假”时，控件的鼠标提示内容。
        /// </summary>
        [Description("报警表达式结果为“假”时，控件的鼠标提示内容。"), Category("AlarmCenter Properties")]
        public object ToolTipForFalse
        {
            get { return GetValue(ToolTipForFalseProperty); }
            set { SetValue(ToolTipForFalseProperty, value); }
        }

        /// <summary>
        /// 设置操作前是否要弹出确认对话框，默认为是。
        /// </summary>
        [Description("设置操作前是否要弹出确认对话框，默认为是。"), Category("AlarmCenter Properties")]
        public bool IsConfirmSet
        {
            get { return (bool)GetValue(IsConfirmSetProperty); }
            set { SetValue(IsConfirmSetProperty, value); }
        }

        /// <summary>
        /// 操作进行后是否要弹出执行结果对话框，默认为不弹出。
        /// </summary>
        [Description("操作进行后是否要弹出执行结果对话框，默认为不弹出。"), Category("AlarmCenter Properties")]
        public bool IsSetAnswer
        {
            get { return (bool)GetValue(IsSetAnswerProperty); }
            set { SetValue(IsSetAnswerProperty, value); }
        }

        /// <summary>
        /// 隐藏表达式；在设备模版中支持%EquipNo%占位符。
        /// </summary>
        [Description("隐藏表达式；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter 基本属性")]
        public string HideExpression
        {
            get { return (string)GetValue(HideExpressionProperty); }
            set { SetValue(HideExpressionProperty, value); }
        }
        /// <summary>
        /// The HideExpr evaluator built in the constructor is reused. Only its input changes, so
        /// the hide binding keeps pointing at the same object.
        /// </summary>
        private static void OnHideExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButton rbtn = d as ImageRadioButton;
            if (rbtn != null)
            {
                if (e.NewValue != e.OldValue)
                {
                    GWControlStatic.BindingBrireraExpression(rbtn, rbtn.HideExpression, HideExpressionProperty);
                    GWControlStatic.BindHideExpression(rbtn, rbtn.HideExpr);
                }
            }
        }

        /// <summary>
        /// 控件闪烁表达式；在设备模版中支持%EquipNo%占位符。
        /// </summary>
        [Description("控件闪烁表达式；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter 基本属性")]
        public string FlashExpression
        {
            get { return (string)GetValue(FlashExpressionProperty); }
            set { SetValue(FlashExpressionProperty, value); }
        }
        /// <summary>
        /// Passes the FlashExpr evaluator, the raw text and IsFlashingProperty together, so the
        /// evaluation result can be linked to IsFlashing.
        /// </summary>
        private static void OnFlashExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButton rbtn = d as ImageRadioButton;
            if (rbtn != null)
            {
                if (e.NewValue != e.OldValue)
                {
                    GWControlStatic.BindingBrireraExpression(rbtn, rbtn.FlashExpression, FlashExpressionProperty);
                    GWControlStatic.BindFlashExpression(rbtn, rbtn.FlashExpr, rbtn.FlashExpression, IsFlashingProperty);
                }
            }
        }

        /// <summary>
        /// 是否正在闪烁
        /// </summary>
        [Description("是否正在闪烁"), Category("AlarmCenter Properties")]
        public bool IsFlashing
        {
            get { return (bool)GetValue(IsFlashingProperty); }
            private set { SetValue(IsFlashingProperty, value); }
        }
        /// <summary>
        /// Forwards the new bool to the shared handler. The cast to bool is safe because IsFlashing
        /// is registered as bool with a false default.
        /// </summary>
        private static void OnIsFlashingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWControlStatic.OnIsFlashingPropertyChanged(d as UIElement, (bool)e.NewValue);
        }

        /// <summary>
        /// 设备的资产编号；在设备模版中支持%EquipNo%占位符。
        /// </summary>
        [Description("设备的资产编号；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter Properties")]
        public string ZiChanID
        {
            get { return (string)GetValue(ZiChanIDProperty); }
            set { SetValue(ZiChanIDProperty, value); }
        }
        /// <summary>
        /// A new asset ID only adds a binding when BindZiChanWeiHu finds it in the asset
        /// dictionary. Otherwise ZiChanWeiHu keeps its earlier value or binding.
        /// </summary>
        private static void OnZiChanIDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButton rbtn = d as ImageRadioButton;
            if (rbtn != null)
            {
                if (e.NewValue != e.OldValue)
                {
                    GWControlStatic.BindingBrireraExpression(rbtn, rbtn.ZiChanID, ZiChanIDProperty);
                    rbtn.BindZiChanWeiHu();
                }
            }
        }

        /// <summary>
        /// 是否正需要进行资产维护
        /// </summary>
        [Description("是否正需要进行资产维护"), Category("AlarmCenter Properties")]
        public bool ZiChanWeiHu
        {
            get { return (bool)GetValue(ZiChanWeiHuProperty); }
            private set { SetValue(ZiChanWeiHuProperty, value); }
        }

        /// <summary>
        /// 是否始终显示资产图标。
        /// </summary>
        [Description("是否始终显示资产图标。"), Category("AlarmCenter Properties")]
        public bool IsZiChanVisible
        {
            get { return (bool)GetValue(IsZiChanVisibleProperty); }
            set { SetValue(IsZiChanVisibleProperty, value); }
        }

        /// <summary>
        /// 信息面板配置字符串；在设备模版中支持%EquipNo%占位符。
        /// </summary>
        [Description("信息面板配置字符串；在设备模版中支持%EquipNo%占位符。"), Category("AlarmCenter Properties")]
        public string InfoConfigString
        {
            get { return (string)GetValue(InfoConfigStringProperty); }
            set { SetValue(InfoConfigStringProperty, value); }
        }
        private static void OnInfoConfigStringPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageRadioButton rbtn = d as ImageRadioButton;
            if (rbtn != null)
            {
                if (e.NewValue != e.OldValue)
                {
                    GWControlStatic.BindingBrireraExpression(rbtn, rbtn.InfoConfigString, InfoConfigStringProperty);
                }
            }
        }

        /// <summary>
        /// 设备类型，显示相应的标准图片。
        /// </summary>
        [Description("设备类型，显示相应的标准图片。"), Category("AlarmCenter Properties")]
        public EquipType EquipType
        {
            get { return (EquipType)GetValue(EquipTypeProperty); }
            set { SetValue(EquipTypeProperty, value); }
        }
        #endregion

        #region Control Lifetime
        /// <summary>
        /// Points DefaultStyleKey at this type so WPF looks up the theme style and template keyed
        /// by ImageRadioButton rather than using the plain RadioButton look.
        /// </summary>
        static ImageRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageRadioButton), new FrameworkPropertyMetadata(typeof(ImageRadioButton)));
        }

        /// <summary>
        /// The three evaluators are created here, before XAML applies any property values, so the
        /// change callbacks that use alarmExpr, HideExpr and FlashExpr always find them. In the
        /// designer each gets false as its constructor argument.
        /// </summary>
        public ImageRadioButton()
            : base()
        {
            IsManipulationEnabled = false; 
            alarmExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            HideExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            FlashExpr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            // The handler is attached to the routed Click event, so clicks from inner template
            // buttons also reach it unless they are marked handled.
            Click += new RoutedEventHandler(ImageRadioButton_Click);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // GetTemplateChild yields null when the template has no part named "ZiChan" or that
            // part is not a Button; both cases skip the asset button.
            btnZiChan = GetTemplateChild("ZiChan") as Button;
            if (btnZiChan != null)
            {
                // The proxy check runs only at runtime with a working proxy. In the designer, or
                // while the proxy is down, the button stays in the template.
                if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) && DataCenter.DataCenter.ProxyIsOk)
                {
                    if (!DataCenter.DataCenter.proxy.SupportZCGL())
                    {
                        // Takes the asset button out of its parent Grid and clears the field, so
                        // the handler below is not attached to a removed element.
                        Grid parentGrid = btnZiChan.Parent as Grid;
                        parentGrid.Children.Remove(btnZiChan);
                        btnZiChan = null;
                    }
                }
            }
            if (btnZiChan != null)
            {
                btnZiChan.Click += new RoutedEventHandler(btnZiChan_Click);
            }

            // The fallback sets a local value, so later changes to Image do not flow into
            // CheckedImage once the template has been applied.
            if (CheckedImage == null)
            {
                CheckedImage = Image;
            }
            // Runs once the template exists so the tooltip matches the IsAlarm value that was
            // bound before the template loaded.
            ApplyButtonStates();
        }
        #endregion

        #region 绑定表达式
        /// <summary>
        /// Owned by this control for its whole life; BindAlarmExpression only swaps its Expression
        /// text.
        /// </summary>
        private ExpressionEvaluation.ExpressionEval alarmExpr;
        /// <summary>
        /// 绑定报警属性
        /// </summary>
        private void BindAlarmExpression()
        {
            alarmExpr.Expression = AlarmExpression;
            alarmExpr.Evaluate();
            Binding myBinding = new Binding("Result");
            myBinding.Source = alarmExpr;
            SetBinding(IsAlarmProperty, myBinding);
        }

        /// <summary>
        /// Built in the constructor and only handed to GWControlStatic by the hide and flash
        /// callbacks.
        /// </summary>
        private ExpressionEvaluation.ExpressionEval HideExpr;
        private ExpressionEvaluation.ExpressionEval FlashExpr;
        #endregion

        #region 资产维护
        private Button btnZiChan;
        /// <summary>
        /// Binds only when ZiChanID is non-null and present in Proxy_DataCenter.ZCItemDict. A
        /// missing ID leaves any previous binding untouched instead of clearing it.
        /// </summary>
        private void BindZiChanWeiHu()
        {
            myZCItem z;
            if (ZiChanID != null && Proxy_DataCenter.ZCItemDict.TryGetValue(ZiChanID, out z))
            {
                System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding("m_ZCDay");
                myBinding.Source = z;
                myBinding.Converter = new ZiChanWeiHuConverter();
                SetBinding(ZiChanWeiHuProperty, myBinding);
            }
        }
        /// <summary>
        /// The asset button sits inside this radio button's template, so its Click bubbles up to
        /// ImageRadioButton_Click. Marking the event handled stops the click command from also
        /// running. A blank ZiChanID opens nothing and leaves the event unhandled, so the click
        /// command still runs.
        /// </summary>
        private void btnZiChan_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ZiChanID))
            {
                GWZiChanWindow gwci = new GWZiChanWindow(ZiChanID);
                gwci.ShowDialog();
                e.Handled = true;
            }
        }
        #endregion

        #region 命令处理
        /// <summary>
        /// 按钮单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Worked cases: alarm true runs ClickCmd; alarm false with a blank ClickCmdForFalse
            // also runs ClickCmd; only alarm false with a non-blank ClickCmdForFalse runs
            // ClickCmdForFalse. The same confirm, answer and info-config settings go with either
            // command.
            if (IsAlarm || string.IsNullOrWhiteSpace(ClickCmdForFalse))
            {
                GWControlStatic.ExecuteClickCmd(ClickCmd, IsConfirmSet, IsSetAnswer, InfoConfigString);
            }
            else
            {
                GWControlStatic.ExecuteClickCmd(ClickCmdForFalse, IsConfirmSet, IsSetAnswer, InfoConfigString);
            }
        }

        /// <summary>
        /// 设置按钮状态
        /// </summary>
        private void ApplyButtonStates()
        {
            // Without an alarm expression the ToolTip is never touched, so a plain ToolTip set on
            // the control stays as it is.
            if (string.IsNullOrWhiteSpace(AlarmExpression)) return;
            if (this.IsAlarm)
            {
                // A blank tooltip for the current state leaves the previous ToolTip in place. For
                // example, with ToolTipForFalse empty, the true-state text stays shown after the
                // alarm clears.
                if (!string.IsNullOrWhiteSpace(this.ToolTipForTrue.ToString()))
                {
                    this.ToolTip = this.ToolTipForTrue;
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(this.ToolTipForFalse.ToString()))
                {
                    this.ToolTip = this.ToolTipForFalse;
                }
            }
        }

        /// <summary>
        /// 根据关联测点绑定报警属性
        /// </summary>
        /// <param name="strGuanLianCheDian"></param>
        private void BindIsAlarmPropertyFromGuanLianCheDian(string strGuanLianCheDian)
        {
            List<string> pars = new List<string>();
            // OneWay, because the converter's ConvertBack throws.
            MultiBinding myMultiBinding = new MultiBinding() { Mode = BindingMode.OneWay };
            foreach (string child in strGuanLianCheDian.Split(new char[] { '+' }))
            {
                int EquipNo = Convert.ToInt32(child.Substring(1, child.IndexOf('.') - 1));
                int Index = Convert.ToInt32(child.Substring(child.IndexOf('.') + 1));
                // The letter is upper-cased, so "e12.3" and "E12.3" select the same case. Letters
                // other than D, E, C and X add nothing.
                switch (char.ToUpper(child[0]))
                {
                    // A 'D' part is parsed but adds neither a binding nor a parameter, so it keeps
                    // the two lists aligned.
                    case 'D':
                        break;
                    case 'E':
                        // Any unknown equipment or point makes the method return before
                        // SetBinding, so IsAlarm keeps its current binding. Parts already
                        // collected are discarded.
                        if (!Proxy_DataCenter.EqpItemDict.ContainsKey(EquipNo)) return;
                        myProxy_EquipItem eq = Proxy_DataCenter.EqpItemDict[EquipNo].EquipItem;
                        // For equipment parts the index is stored as text. The converter later
                        // compares it with the integer value of the bound m_State.
                        pars.Add(Index.ToString());
                        Binding myBinding = new Binding("m_State");
                        myBinding.Source = eq;
                        myMultiBinding.Bindings.Add(myBinding);
                        break;
                    case 'C':
                        if (!Proxy_DataCenter.EqpItemDict.ContainsKey(EquipNo)) return;
                        if (!Proxy_DataCenter.EqpItemDict[EquipNo].YCItemDict.ContainsKey(Index)) return;

                        myProxy_YCItem yc = Proxy_DataCenter.EqpItemDict[EquipNo].YCItemDict[Index];
                        pars.Add("C");
                        Binding myBinding1 = new Binding("m_IsAlarm");
                        myBinding1.Source = yc;
                        myMultiBinding.Bindings.Add(myBinding1);
                        break;
                    case 'X':
                        if (!Proxy_DataCenter.EqpItemDict.ContainsKey(EquipNo)) return;
                        if (!Proxy_DataCenter.EqpItemDict[EquipNo].YXItemDict.ContainsKey(Index)) return;

                        myProxy_YXItem yx = Proxy_DataCenter.EqpItemDict[EquipNo].YXItemDict[Index];
                        pars.Add("X");
                        Binding myBinding2 = new Binding("m_IsAlarm");
                        myBinding2.Source = yx;
                        myMultiBinding.Bindings.Add(myBinding2);
                        break;
                }
            }
            // pars holds one entry per binding, in the same order, and the converter relies on
            // that order to pair each value with its entry.
            myMultiBinding.Converter = new IsAlarmPropertyMultiBindingConverter();
            myMultiBinding.ConverterParameter = pars;
            // Replaces any alarmExpr binding on IsAlarm, so whichever of the two bind methods runs
            // last decides the alarm state.
            this.SetBinding(ImageRadioButton.IsAlarmProperty, myMultiBinding);
        }
        #endregion

        #region IGWControl 接口
        // 遥控按钮的命令
        private string btncommand;
        /// <summary>
        /// These IGWControl members are plain fields behind CLR properties, not dependency
        /// properties, so they cannot be targets of bindings or style setters.
        /// </summary>
        public string BtnCommand
        {
            get { return btncommand; }
            set { btncommand = value; }
        }

        // 遥控按钮的参数
        private string btndata;
        public string BtnData
        {
            get { return btndata; }
            set { btndata = value; }
        }

        // 动作类型
        private string btntype;
        public string BtnType
        {
            get { return btntype; }
            set { btntype = value; }
        }

        // 遥控按钮显示的标题
        private string btntooltip;
        public string BtnTooltip
        {
            get { return btntooltip; }
            set { btntooltip = value; }
        }

        // 备注
        private string remark;
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }
        #endregion
    }

    /// <summary>
    /// Shows the normal image only while not in alarm: false gives Visible and true gives Hidden.
    /// Hidden still keeps layout space, so swapping images does not resize the control. A non-bool
    /// value makes the cast throw.
    /// </summary>
    public class NormalImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool bAlarm = (bool)value;
            if (!bAlarm) return Visibility.Visible; else return Visibility.Hidden;
        }

        /// <summary>
        /// Binding is one way only; ConvertBack throws for every call.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The opposite sense to NormalImageConverter: a true checked flag gives Visible and false
    /// gives Hidden.
    /// </summary>
    public class CheckedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool bChecked = (bool)value;
            if (bChecked) return Visibility.Visible; else return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    
    /// <summary>
    /// Expects three values in order: alarm flag, flash flag, then Style2Alarm. When flashing in
    /// Style2 the normal image is always hidden. Otherwise it behaves like NormalImageConverter;
    /// for example, alarm false, flash true and Style1 gives Visible, while the same with Style2
    /// gives Hidden.
    /// </summary>
    public class sdNormalImageConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool bAlarm = (bool)value[0];
            bool Flash = (bool)value[1];
            Style2Alarm alarmStyle = (Style2Alarm)value[2];
            if (Flash == true && alarmStyle == Style2Alarm.Style2) return Visibility.Hidden;
            if (!bAlarm) return Visibility.Visible; else return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Same value order and Style2 flash rule as sdNormalImageConverter, after which a true checked
    /// flag gives Visible and false gives Hidden.
    /// </summary>
    public class sdCheckedImageConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool bChecked = (bool)value[0];
            bool Flash = (bool)value[1];
            Style2Alarm alarmStyle = (Style2Alarm)value[2];
            if (Flash == true && alarmStyle == Style2Alarm.Style2) return Visibility.Hidden;
            if (bChecked) return Visibility.Visible; else return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Walks the bound values and the parameter list in step and returns true at the first match. A
    /// "C" or "X" entry matches when its bool value is true. Any other entry is parsed as an int
    /// and matches when the EquipState value cast to int equals it. No match, no values, or a
    /// parameter that is not a List&lt;string&gt; gives false.
    /// </summary>
    public class IsAlarmPropertyMultiBindingConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int i = 0;
            List<string> strlist = parameter as List<string>;
            if (strlist != null)
            {
                foreach (object v in values)
                {
                    // Example: parameter ["3","C"] with values [a state equal to 2, true] fails
                    // the first entry since 2 is not 3, then matches "C" and returns true.
                    if (strlist[i] == "C" || strlist[i] == "X")
                    {
                        bool b = (bool)v;
                        if (b) return true;
                    }
                    else
                    {
                        int index = int.Parse(strlist[i]);
                        EquipState st = (EquipState)v;
                        if ((int)st == index)
                        {
                            return true;
                        }
                    }
                    // The counter moves only after a non-matching value, keeping strlist[i] paired
                    // with the current value.
                    i++;
                }
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Style1为正常和报警图片交替闪烁；Style2为仅报警图片闪烁。
    /// </summary>
    public enum Style2Alarm
    {
        /// <summary>
        /// Default for AlarmStyle. Only Style2 changes what the sd converters return, by hiding
        /// their image while the flash flag is true.
        /// </summary>
        Style1,
        Style2
    }
}
