/*
 * Wraps content in a control whose hiding and flashing are driven by expressions. HideExpression
 * and FlashExpression each have their own evaluator, so they share no evaluation state. When
 * either text changes, BindingBrireraExpression runs on it first, and then GWControlStatic binds
 * it to that expression's evaluator. The flash binding targets IsFlashing, and each IsFlashing
 * change is passed with its new value to the shared static handler.
 */
using System.Windows;
using System.Windows.Controls;
using ExpressionEvaluation;
using System.ComponentModel;

namespace AlarmCenter.PelleLia
{
    [Description("基本容器控件，用于包含其它控件，对被包含者附加隐藏、闪烁属性。")]
    [Category("AlarmCenter Properties")]
    public class GWContainer : ContentControl, IGWControl
    {
        #region Fields
        public static readonly DependencyProperty HideExpressionProperty =
                    DependencyProperty.Register("HideExpression", typeof(string), typeof(GWContainer),
                    new UIPropertyMetadata(null, new PropertyChangedCallback(OnHideExpressionPropertyChanged)));


        public static readonly DependencyProperty FlashExpressionProperty =
            DependencyProperty.Register("FlashExpression", typeof(string), typeof(GWContainer),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnFlashExpressionPropertyChanged)));


        public static readonly DependencyProperty IsFlashingProperty =
            DependencyProperty.Register("IsFlashing", typeof(bool), typeof(GWContainer),
            new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsFlashingPropertyChanged)));
        #endregion
        #region Properties

        [Category("AlarmCenter AlarmCenter 基本属性")]
        [Description("控件隐藏表达式；在设备模版中支持%EquipNo%占位符。")]
        public string HideExpression
        {
            get { return (string)GetValue(HideExpressionProperty); }
            set { SetValue(HideExpressionProperty, value); }
        }


        [Category("AlarmCenter AlarmCenter 基本属性")]
        [Description("控件闪烁表达式；在设备模版中支持%EquipNo%占位符。")]
        public string FlashExpression
        {
            get => (string)GetValue(FlashExpressionProperty);
            set => SetValue(FlashExpressionProperty, value);
        }
        [Category("AlarmCenter Properties")]
        [Description("是否正在闪烁")]
        public bool IsFlashing
        {
            get { return (bool)GetValue(IsFlashingProperty); }
            // The private setter leaves this value to the flash binding rather than to callers.
            private set { SetValue(IsFlashingProperty, value); }
        }

        #endregion


        #region Constructors
        static GWContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GWContainer),
                new FrameworkPropertyMetadata(typeof(GWContainer)));
        }

        public GWContainer()
        {
            // Separate evaluators for hiding and flashing; each one gets false in the designer and
            // true at run time.
            HideExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
            FlashExpr = new ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
        }
        #endregion

        #region Private methods


        private ExpressionEval HideExpr;

        //控件隐藏表达式变化
        private static void OnHideExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GWContainer control = d as GWContainer;
            if (control != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(control, control.HideExpression, HideExpressionProperty);
                // Only HideExpr is passed here, whereas the flash path also passes the expression
                // text and a target property.
                GWControlStatic.BindHideExpression(control, control.HideExpr);
            }
        }

        //闪烁表达式
        private ExpressionEval FlashExpr;
        private static void OnFlashExpressionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as GWContainer;
            if (control != null && e.NewValue != e.OldValue)
            {
                GWControlStatic.BindingBrireraExpression(control, control.FlashExpression, FlashExpressionProperty);
                // IsFlashingProperty is given as the target, so IsFlashing follows this expression
                // and OnIsFlashingPropertyChanged applies each change.
                GWControlStatic.BindFlashExpression(control, control.FlashExpr, control.FlashExpression, IsFlashingProperty);
            }
        }

        private static void OnIsFlashingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // d is the GWContainer this callback is registered for, and therefore a UIElement;
            // only the new state is passed on.
            GWControlStatic.OnIsFlashingPropertyChanged(d as UIElement, (bool)e.NewValue);
        }


        #endregion
    }
}
