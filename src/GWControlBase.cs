/*
 * Base control that adds expression-driven hiding and flashing, plus an optional hover popup
 * showing an equipment template. When HideExpression or FlashExpression is set,
 * GWControlStatic.BindingBrireraExpression runs first. The matching ExpressionEval, created in the
 * constructor, is then passed to a GWControlStatic helper, and for flashing IsFlashingProperty is
 * passed as well. A change of IsFlashing is forwarded to
 * GWControlStatic.OnIsFlashingPropertyChanged. When the template is applied, InitPopup builds the
 * popup from the Popup_* values held at that moment.
 */
using ExpressionEvaluation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using AlarmCenter.GWWpfCustomControlLibrary;

namespace AlarmCenter.PelleLia
{
    [Category("AlarmCenter Properties")]
    [Description("一些控件的基类，不直接在组态中使用。具有隐藏和闪烁属性。")]
    public class GWControlBase : Control, IGWControl
    {
        /// <summary>
        /// Derived types inherit this style-key override unless they register their own, so without
        /// one they get the GWControlBase style.
        /// </summary>
        static GWControlBase()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GWControlBase),
                new FrameworkPropertyMetadata(typeof(GWControlBase)));
        }

        // The DependencyProperty. 
        public static readonly DependencyProperty HideExpressionProperty =
        DependencyProperty.Register("HideExpression", typeof(string), typeof(GWControlBase), new UIPropertyMetadata(null, OnHideExpressionPropertyChanged));

        /// <summary>
        /// Skips the update when old and new are the same object. Otherwise it runs
        /// BindingBrireraExpression on the new text, then passes HideExpr to BindHideExpression.
        /// </summary>
        static void OnHideExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWControlBase control = d as GWControlBase;
            if (control != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(control, control.HideExpression, GWControlBase.HideExpressionProperty);
                GWControlStatic.BindHideExpression(control, control.HideExpr);
            }
        }

        /// <summary>
        /// 该表达式计算值为true时，该控件隐藏；否则，该控件显示。在设备模板中支持%EquipNo%占位符；默认值为空
        /// </summary>
        [Category("AlarmCenter 基本属性")]
        [Description("控件隐藏表达式；在设备模版中支持%EquipNo%占位符。")]
        public string HideExpression
        {
            get { return (string)GetValue(HideExpressionProperty); }
            set { SetValue(HideExpressionProperty, value); }
        }


        //FlashExpression
        public static readonly DependencyProperty FlashExpressionProperty =
        DependencyProperty.Register("FlashExpression", typeof(string), typeof(GWControlBase),
        new FrameworkPropertyMetadata(null, OnFlashExpressionPropertyChanged));

        /// <summary>
        /// After BindingBrireraExpression, BindFlashExpression receives FlashExpr, the current text
        /// and IsFlashingProperty, which makes IsFlashing the property named as the flash target.
        /// </summary>
        static void OnFlashExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWControlBase control = d as GWControlBase;
            if (control != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(control, control.FlashExpression, GWControlBase.FlashExpressionProperty);
                GWControlStatic.BindFlashExpression(control, control.FlashExpr, control.FlashExpression, GWControlBase.IsFlashingProperty);

            }
        }

        /// <summary>
        /// 该表达式计算值为true时，该控件闪烁；否则，不闪烁。在设备模板中支持%EquipNo%占位符；默认值为空
        /// </summary>
        [Description("控件闪烁表达式；在设备模版中支持%EquipNo%占位符。")]
        [Category("AlarmCenter 基本属性")]
        public string FlashExpression
        {
            get { return (string)GetValue(FlashExpressionProperty); }
            set { SetValue(FlashExpressionProperty, value); }
        }

        /// <summary>
        /// Property "IsFlashing" changed.
        /// It Gets called whenever the value of the "IsFlashing" property changes.
        /// </summary>
        private static void OnIsFlashingPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // d is always a GWControlBase here, so the UIElement cast never yields null;
            // e.NewValue is the bool stored in IsFlashing.
            GWControlStatic.OnIsFlashingPropertyChanged(d as UIElement, (bool)e.NewValue);
        }

        // The DependencyProperty. 
        public static readonly DependencyProperty IsFlashingProperty =
            DependencyProperty.Register("IsFlashing", typeof(bool), typeof(GWControlBase),
                new UIPropertyMetadata(false, OnIsFlashingPropertyChanged));

        /// <summary> 
        /// 是否正在闪烁
        /// </summary> 
        [Description("是否正在闪烁")]
        [Category("AlarmCenter Properties")]
        public bool IsFlashing
        {
            // The setter is private, so outside code can change IsFlashing only through SetValue
            // or a binding on IsFlashingProperty.
            get { return (bool)GetValue(IsFlashingProperty); }
            private set { SetValue(IsFlashingProperty, value); }
        }

        /// <summary>
        /// Both evaluators get true outside the designer and false inside it. They are created here
        /// so that the property callbacks, which dereference them, always find an instance.
        /// </summary>
        public GWControlBase()
        {
            HideExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            FlashExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
        }

        /// <summary>
        /// InitPopup runs after the base template step. Each further call builds a new popup and
        /// template instance and stores it in pup, replacing the earlier one.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            InitPopup();
        }

        ExpressionEval HideExpr;
        ExpressionEval FlashExpr;

        #region 组件弹出框属性

        [Category("AlarmCenter Popup Properties")]
        [Description("Popup设备模板Class全名，例如：AlarmCenter.EquipControl.GWUPS_UL33")]
        public string Popup_EquipClassName
        {
            get { return (string)GetValue(Popup_EquipClassNameProperty); }
            set { SetValue(Popup_EquipClassNameProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so it defaults to null; with no value set, InitPopup
        /// creates no popup.
        /// </summary>
        public static readonly DependencyProperty Popup_EquipClassNameProperty =
            DependencyProperty.Register("Popup_EquipClassName", typeof(string), typeof(GWControlBase)
        );

        /// <summary>
        /// Defaults to -1 through its metadata. InitPopup copies that value into the template's
        /// EquipNo when nothing else is set.
        /// </summary>
        [Category("AlarmCenter Popup Properties")]
        [Description(" Popup设备模板EquipNo的值；在设备模板中用占位符%EquipNo%表示")]
        public int Popup_EquipNo
        {
            get { return (int)GetValue(Popup_EquipNoProperty); }
            set { SetValue(Popup_EquipNoProperty, value); }
        }
        // The DependencyProperty. 
        public static readonly DependencyProperty Popup_EquipNoProperty =
            DependencyProperty.Register("Popup_EquipNo", typeof(int), typeof(GWControlBase),
            new PropertyMetadata(-1)
        );

        /// <summary>
        /// InitPopup copies this and Popup_NoList to the template's TxList and NoList as raw
        /// strings; nothing here splits them.
        /// </summary>
        [Description("文本集合，各文本之间由英文“,”隔开；在设备模板中用占位符%Ti%表示，i从1开始表示第一个文本。")]
        [Category("AlarmCenter Popup Properties")]
        public string Popup_TxList
        {
            get { return (string)GetValue(Popup_TxListProperty); }
            set { SetValue(Popup_TxListProperty, value); }
        }
        // The DependencyProperty. 
        public static readonly DependencyProperty Popup_TxListProperty =
            DependencyProperty.Register("Popup_TxList", typeof(string), typeof(GWControlBase)
        );

        [Category("AlarmCenter Popup Properties")]
        [Description("整数集合，各整数之间由英文“,”隔开；在设备模板中用占位符%Ni%表示，i从1开始表示第一个整数。")]
        public string Popup_NoList
        {
            get { return (string)GetValue(Popup_NoListProperty); }
            set { SetValue(Popup_NoListProperty, value); }
        }
        // The DependencyProperty. 
        public static readonly DependencyProperty Popup_NoListProperty =
            DependencyProperty.Register("Popup_NoList", typeof(string), typeof(GWControlBase)
        );

        /// <summary>
        /// Returns without changing anything when Popup_EquipClassName is null, empty or
        /// whitespace, or when ConstructTemplateEquip returns null. The Popup_* values are copied
        /// only once, so later changes do not reach the template until the template is applied
        /// again.
        /// </summary>
        private void InitPopup()
        {
            if (string.IsNullOrWhiteSpace(this.Popup_EquipClassName))
            {
                return;
            }
            GWEquipControl eqc = GWPageViewContent.ConstructTemplateEquip(this.Popup_EquipClassName);
            if (eqc != null)
            {
                eqc.EquipNo = this.Popup_EquipNo;
                eqc.TxList = this.Popup_TxList;
                eqc.NoList = this.Popup_NoList;
                // The hand cursor is set only when a template was actually built, so it marks
                // controls that have a popup.
                this.Cursor = Cursors.Hand;
                pup = new System.Windows.Controls.Primitives.Popup();
                // IsOpen follows IsMouseOver one way, so the popup opens while the pointer is over
                // this control and closes when IsMouseOver turns false.
                Binding bind = new Binding("IsMouseOver");
                bind.Source = this;
                bind.Mode = BindingMode.OneWay;
                pup.SetBinding(System.Windows.Controls.Primitives.Popup.IsOpenProperty, bind);
                pup.PlacementTarget = this;
                // MousePoint places the popup at the pointer relative to PlacementTarget, and
                // AllowsTransparency lets transparent areas of the template show what lies
                // beneath.
                pup.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                pup.AllowsTransparency = true;
                pup.Child = eqc;
            }
        }
        /// <summary>
        /// Holds the popup built by InitPopup; it stays null when no popup was made.
        /// </summary>
        private System.Windows.Controls.Primitives.Popup pup;
        #endregion
    }
}
