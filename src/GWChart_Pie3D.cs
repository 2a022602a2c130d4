/*
 * Draws a 3D pie chart inside a templated Viewport3D, either as two slices from one percentage or
 * as many slices from a comma-separated list of values. Text in PercentAExpression or
 * PiePartsExpression goes to one shared evaluator, and its Result is bound one-way to PercentA or
 * PieParts. Any change to PercentA, PercentB or PieParts rebuilds the pie. Each slice is an
 * extruded mesh with a text billboard at its middle angle, and a binding moves it outward by
 * PopOutDistance. Hovering lifts a slice and adds specular and emissive materials, and leaving
 * restores a plain diffuse one. The converters turn the evaluator's result into a double, the
 * pop-out distance into a translation, and a look direction into a camera position.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Data;
using System.Globalization;

namespace AlarmCenter.PelleLia
{
    /// <summary>
    /// The template must hold a Viewport3D named MainViewport, and CreatePie draws nothing until
    /// OnApplyTemplate has found it. The viewport's first child is kept across rebuilds, and every
    /// later child is replaced.
    /// </summary>
    [Description("用于绘制3D效果百分比饼图。")]
    [Category("AlarmCenter Properties")]
    [TemplatePart(Name = "MainViewport", Type = typeof(Viewport3D))]
    public class GWChart_Pie3D : GWControlBase
    {
        #region Fields

        /// <summary>
        /// Set from the template in OnApplyTemplate. It stays null if the template has no
        /// Viewport3D of that name, and then no slices or labels are ever added.
        /// </summary>
        private Viewport3D mainViewport;

        #region 百分比模式相关

        //第一部分表达式
        public static readonly DependencyProperty PercentAExpressionProperty = 
            DependencyProperty.Register("PercentAExpression", typeof(String), typeof(GWChart_Pie3D),
            new PropertyMetadata(String.Empty, new PropertyChangedCallback(OnPercentAExpressionPropertyChanged)));

        //第一部分百分比
        public static readonly DependencyProperty PercentAProperty =
            DependencyProperty.Register("PercentA", typeof(Double), typeof(GWChart_Pie3D),
            new PropertyMetadata(0.2, new PropertyChangedCallback(PercentagesPropertyChangedCallback)));

        //第二部分百分比
        public static readonly DependencyProperty PercentBProperty =
            DependencyProperty.Register("PercentB", typeof(Double), typeof(GWChart_Pie3D), 
            new PropertyMetadata(0.0, new PropertyChangedCallback(PercentagesPropertyChangedCallback)));


        //用表达方式来描述pieParts添加到饼图系统中
        public static readonly DependencyProperty PiePartsExpressionProperty =
            DependencyProperty.Register("PiePartsExpression", typeof(String), typeof(GWChart_Pie3D),
            new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnPiePartsExpressionPropertyChanged)));

        //各部分的值，格式："1,2,3,5"，逗号隔开
        public static readonly DependencyProperty PiePartsProperty =
            DependencyProperty.Register("PieParts", typeof(String), typeof(GWChart_Pie3D),
            new PropertyMetadata(null, new PropertyChangedCallback(PercentagesPropertyChangedCallback)));

        //各部分的颜色值
        public static readonly DependencyProperty PiePartsBrushProperty =
            DependencyProperty.Register("PiePartsBrush", typeof(String), typeof(GWChart_Pie3D),
            new PropertyMetadata("Red,Blue,Yellow,DeepSkyBlue,Lime"));

        //第一部分和第二部分的颜色
        public static readonly DependencyProperty BrushAProperty =
            DependencyProperty.Register("BrushA", typeof(Brush), typeof(GWChart_Pie3D),
            new PropertyMetadata(new SolidColorBrush(Colors.Blue)));

        public static readonly DependencyProperty BrushBProperty =
            DependencyProperty.Register("BrushB", typeof(Brush), typeof(GWChart_Pie3D),
            new PropertyMetadata(new SolidColorBrush(Colors.Red)));
        #endregion

        //3d饼图各扇形的突出偏移距离
        public static readonly DependencyProperty PopOutDistanceProperty =
            DependencyProperty.Register("PopOutDistance", typeof(Double), 
            typeof(GWChart_Pie3D), new PropertyMetadata((double)2));

        //摄像机观看方向
        public static readonly DependencyProperty LookDirectionProperty =
                DependencyProperty.Register("LookDirection", typeof(Vector3D), typeof(GWChart_Pie3D),
                new PropertyMetadata(new Vector3D(0, 1, -1)));
        #endregion

        #region Constructors
        static GWChart_Pie3D()
        {
            // Makes the control use the style keyed by GWChart_Pie3D rather than the base class's
            // style, so the template it applies is the one that must supply MainViewport.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GWChart_Pie3D),
                new FrameworkPropertyMetadata(typeof(GWChart_Pie3D)));
        }

        public GWChart_Pie3D()
        {
            // One evaluator serves both expression properties. The flag passed is false in the
            // designer and true at run time.
            Expr = new ExpressionEvaluation.ExpressionEval(!DesignerProperties.GetIsInDesignMode(this));
        }
        #endregion

        #region Properties

        [Description("饼图第一部分百分比绑定表达式，值应在0-1之间；在设备模版中支持%EquipNo%占位符")]
        [Category("AlarmCenter Properties")]
        public String PercentAExpression
        {
            get { return (String)GetValue(PercentAExpressionProperty); }
            set { SetValue(PercentAExpressionProperty, value); }
        }

        [Description("饼图第一部分百分比，例如0.2")]
        [Category("AlarmCenter Properties")]
        public Double PercentA
        {
            get { return (Double)GetValue(PercentAProperty); }
            // The private setter leaves PercentA to the one-way binding on the evaluator's Result,
            // which BindPercentAExpression sets when PercentAExpression is not blank.
            private set { SetValue(PercentAProperty, value); }
        }

        [Description("饼图第二部分百分比，默认为0.0，此时实际为1-percentA")]
        [Category("AlarmCenter Properties")]
        public Double PercentB
        {
            // Only CreatePie reads this value. Exactly 0.0 makes the second slice fill the rest of
            // the pie, 1 - PercentA.
            get { return (double)GetValue(PercentBProperty); }
            private set { SetValue(PercentBProperty, value); }
        }

        [Description("组成饼图的各部分值，用逗号隔开，例如$C1(209,57)+\", \"+$C1(209,62)+\",\"+$C1(209,67)+\", \"+$C1(209,72)+\", \"+$C1(211,4)")]
        [Category("AlarmCenter Properties")]
        public String PiePartsExpression
        {
            get { return (String)GetValue(PiePartsExpressionProperty); }
            set { SetValue(PiePartsExpressionProperty, value); }
        }

        [Description(" ")]
        [Category("AlarmCenter Properties")]
        public String PieParts
        {
            get { return (String)GetValue(PiePartsProperty); }
            // Receives the evaluator's Result as text when only PiePartsExpression is set, and
            // each change rebuilds the pie through PercentagesPropertyChangedCallback.
            private set { SetValue(PiePartsProperty, value); }
        }
        [Description("饼图各部分颜色值，用逗号隔开，Red,Blue,Yellow,DeepSkyBlue,Lime")]
        [Category("AlarmCenter Properties")]
        public String PiePartsBrush
        {
            // This property has no change callback, so new colour names take effect only at the
            // next rebuild.
            get { return (String)GetValue(PiePartsBrushProperty); }
            set { SetValue(PiePartsBrushProperty, value); }
        }

        [Description("饼图第一部分填充画刷,默认为蓝色")]
        [Category("AlarmCenter Properties")]
        public Brush BrushA
        {
            get { return (Brush)GetValue(BrushAProperty); }
            set { SetValue(BrushAProperty, value); }
        }

        [Description("饼图第二部分填充画刷，默认为红色")]
        [Category("AlarmCenter Properties")]
        public Brush BrushB
        {
            get { return (Brush)GetValue(BrushBProperty); }
            set { SetValue(BrushBProperty, value); }
        }

        [Description("各部分扇形的顶点距离饼图中心原点的偏移量，默认为2.0")]
        [Category("AlarmCenter Properties")]
        public Double PopOutDistance
        {
            get { return (Double)GetValue(PopOutDistanceProperty); }
            // This property has no change callback. Slices follow it live through their Transform
            // binding, but labels keep the offset computed when the pie was built.
            set { SetValue(PopOutDistanceProperty, value); }
        }

        [Description("观看三维饼图模型的Camera视角方向，默认为（0,1,-1）；俯视为(0,0,-1)")]
        [Category("AlarmCenter Properties")]
        public Vector3D LookDirection
        {
            get { return (Vector3D)GetValue(LookDirectionProperty); }
            set { SetValue(LookDirectionProperty, value); }
        }
        #endregion

        #region 百分比感知表达式类方法

        private static void OnPercentAExpressionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWChart_Pie3D control = sender as GWChart_Pie3D;
            if (control != null)
            {
                // Runs the BRIRERA binding helper on the text before handing it to the shared
                // evaluator. Both expression properties write to the same Expr, so whichever
                // changed last becomes the evaluated expression.
                GWControlStatic.BindingBrireraExpression(control, control.PercentAExpression, PercentAExpressionProperty);
                control.Expr.Expression = control.PercentAExpression;
                control.Expr.Evaluate();
                // Re-binding targets PercentA when PercentAExpression has text, and PieParts
                // otherwise.
                control.BindPercentAExpression();
            }
        }

        private static void OnPiePartsExpressionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWChart_Pie3D control = sender as GWChart_Pie3D;
            if (control != null)
            {
                GWControlStatic.BindingBrireraExpression(control, control.PiePartsExpression, PiePartsExpressionProperty);
                control.Expr.Expression = control.PiePartsExpression;
                control.Expr.Evaluate();
                // This calls the same binder as the PercentA path, so if PercentAExpression also
                // has text, PercentA still gets the binding and PieParts does not.
                control.BindPercentAExpression();

            }
        }
        #endregion


        #region Private Methods

        private ExpressionEvaluation.ExpressionEval Expr;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            mainViewport = this.GetTemplateChild("MainViewport") as Viewport3D;
            // Binding here uses both expressions as they stand when the template applies, and then
            // the pie is drawn for the first time.
            BindPercentAExpression();
            CreatePie();
        }

        /// <summary>
        /// Each call binds one target at most. PercentA gets a numeric converter when
        /// PercentAExpression has text; otherwise PieParts takes Result as raw text when
        /// PiePartsExpression has text. With both blank, no binding is made.
        /// </summary>
        private void BindPercentAExpression()
        {
            Binding newBinding = new Binding("Result");
            newBinding.Source = Expr;
            newBinding.Mode = BindingMode.OneWay;

            if (!string.IsNullOrWhiteSpace(PercentAExpression))
            {
                // Result may be any object, and the converter turns it into a double, or 0 if the
                // conversion throws.
                newBinding.Converter = new PercentADoubleConverter();
                SetBinding(PercentAProperty, newBinding);
                return;
            }
            if (!string.IsNullOrWhiteSpace( PiePartsExpression))
            {
                // PieParts takes Result without a converter and is parsed later, in CreatePie.
                SetBinding(PiePartsProperty, newBinding);
            }
        }

        private static void PercentagesPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            GWChart_Pie3D control = sender as GWChart_Pie3D;
            if (control != null)
            {
                // Every change to PercentA, PercentB or PieParts rebuilds the whole pie from
                // scratch.
                control.CreatePie();
            }
        }

        private void CreatePie()
        {
            // Property callbacks can fire before OnApplyTemplate, so drawing waits until the
            // viewport exists.
            if (mainViewport == null) return;

            int count = mainViewport.Children.Count;
            // Removes at index 1, count - 1 times, so the first child survives and every slice and
            // label from the previous build is gone.
            for (int i = 1; i < count; i++) { mainViewport.Children.RemoveAt(1); }

            // Percent mode takes priority over the parts list whenever PercentAExpression has
            // text.
            if (!string.IsNullOrWhiteSpace(PercentAExpression))//百分比模式
            {
                CreateSlice(PercentA, 0.0, BrushA);
                // Starts are fractions of a full turn. Example: PercentA 0.2 with PercentB 0.0
                // gives a 0.2 slice from 0 and a 0.8 slice from 0.2.
                if (PercentB == 0.0)
                {
                    CreateSlice(1 - PercentA, PercentA, BrushB);
                }
                else
                {
                    // With PercentB set, the two slices need not fill the pie: 0.2 and 0.5 cover 0
                    // to 0.7 and leave 0.3 of the circle empty.
                    CreateSlice(PercentB, PercentA, BrushB);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(PiePartsExpression))//自定义部分模式
                {
                    DoubleCollectionConverter DCTR = new DoubleCollectionConverter();
                    // Every *** in the text becomes 0 before parsing, so that entry becomes a zero
                    // share.
                    string PiePartsStr = PieParts.Replace("***", "0");
                    // DoubleCollectionConverter parses the separated numbers, so "1,2,3" gives DC
                    // the values 1, 2 and 3.
                    DoubleCollection DC = DCTR.ConvertFrom(PiePartsStr) as DoubleCollection;
                    // Running start of the next slice, as a fraction of a turn.
                    double SliceTotal = 0.0;
                    // Brush names pair with the values in the same order. With fewer names than
                    // values, the names are used again from the first.
                    string[] BrushString = PiePartsBrush.Split(',');
                    //画饼的每一块
                    for (int j = 0; j < DC.Count; j++)
                    {
                        //计算每块扇形所占的比例
                        double SlicePercentage = DC[j] / DC.Sum();
                        // Each share is the value over the total. Example: 1, 2 and 3 sum to 6,
                        // giving 1/6 from 0, 2/6 from 1/6 and 3/6 from 0.5, coloured Red, Blue and
                        // Yellow with the default brushes. Brush names pair with the values in
                        // order.
                        CreateSlice(SlicePercentage, SliceTotal, (Brush)new BrushConverter().ConvertFrom(BrushString[j % BrushString.Length]));
                        SliceTotal = SliceTotal + SlicePercentage;
                    }
                }

            }
        }

        /*******************************************************/
        /*画饼图中的扇形
         * 参数：percent：扇形所占的比例;
         *       currentAngle：扇形所占的比例的起始点;
         *       pieBrush:扇形填充的颜色
        ********************************************************/
        private ModelUIElement3D CreateSlice(double percent, double currentAngle, Brush pieBrush)
        {
            // Angles are fractions of a full turn: 0 lies at (0, -radius), and 0.25 lies at
            // (radius, 0).
            double distance = PopOutDistance;
            // Radius fixed at 20 model units; rim points and label anchors both lie on this
            // circle.
            double radius = 20;

            // Middle of the slice in radians. Example: percent 0.25 from 0 gives 0.125 × 2π = π/4,
            // so with PopOutDistance 2 popoutPoint is about (1.41, -1.41).
            double midAngle = (currentAngle + (percent / 2)) * 2 * Math.PI;
            Point popoutPoint =
            new Point(distance * Math.Sin(midAngle), -distance * Math.Cos(midAngle));
            // The same middle angle on the rim at radius 20, about (14.1, -14.1) in the example
            // above; this anchors the label.
            Point percentPoint = new Point(radius * Math.Sin((currentAngle + (percent / 2)) * 2 * Math.PI),
            -radius * Math.Cos((currentAngle + (percent / 2)) * 2 * Math.PI));
            ModelUIElement3D pieSlice = new ModelUIElement3D();
            GeometryModel3D mainGeometry = new GeometryModel3D();
            DiffuseMaterial DM = new DiffuseMaterial();
            DM.Brush = pieBrush;
            mainGeometry.Material = DM;
            MeshGeometry3D triangleMesh = new MeshGeometry3D();
            mainGeometry.Geometry = triangleMesh;
            // One rim point per 0.005 of a turn (1.8 degrees). The cast truncates, so 0.25 gives
            // 50 steps, while 0.333 gives 66 and the last point sits at 0.33.
            int Max_I = (int)(percent * 200);
            // Index 0 is the centre, the shared apex of the top face's fan triangles.
            triangleMesh.Positions.Add(new Point3D(0, 0, 0));
            // Adds Max_I + 1 rim points: 51 for a quarter slice, which makes 52 positions with the
            // centre.
            for (int i = 0; i <= Max_I; i++)
            {
                Point point1 = new Point(radius * Math.Sin(currentAngle * 2 * Math.PI),
                -radius * Math.Cos(currentAngle * 2 * Math.PI));
                // This advances the currentAngle parameter itself. midAngle and percentPoint were
                // computed before the loop, so they still use the start angle.
                currentAngle = currentAngle + 0.005;
                // Add the mesh points.
                triangleMesh.Positions.Add(new Point3D(point1.X, point1.Y, 0));
            }
            // From here Max_I is the count of top-face positions, and index Max_I + k is the
            // bottom-face copy of index k.
            Max_I = triangleMesh.Positions.Count;
            for (int i = 0; i < Max_I; i++)
            {
                // Fan triangles run from the centre across each pair of neighbouring rim points to
                // make the top face.
                CreateTriangleIndices
                 (triangleMesh, 0, i + 1, i + 2);
            }
            //创建三维效果
            for (int i = 0; i < Max_I; i++)
            {
                // Copies each top position to z = -3, which gives the slice its thickness.
                triangleMesh.Positions.Add
                (new Point3D(triangleMesh.Positions[i].X, triangleMesh.Positions[i].Y, -3));
            }
            // These four triangles close the two flat sides, joining the centre to the first and
            // last rim points on both faces.
            CreateTriangleIndices(triangleMesh, 0, Max_I + 1, 1);
            CreateTriangleIndices(triangleMesh, Max_I, Max_I + 1, 0);
            CreateTriangleIndices(triangleMesh, Max_I, Max_I - 1, triangleMesh.Positions.Count - 1);
            CreateTriangleIndices(triangleMesh, Max_I, 0, Max_I - 1);
            // Two triangles per rim segment join top points i and i + 1 to their bottom copies,
            // which forms the curved outer wall.
            for (int i = 1; i < Max_I; i++)
            {
                CreateTriangleIndices(triangleMesh, i, i + Max_I, i + 1);
                CreateTriangleIndices(triangleMesh, i + 1, i + Max_I, i + Max_I + 1);
            }
            pieSlice.Model = mainGeometry;
            pieSlice.MouseEnter += pieSlice_MouseEnter;
            pieSlice.MouseLeave += pieSlice_MouseLeave;
            // The slice's offset is a live binding, so changing PopOutDistance moves it along
            // midAngle without a rebuild. The hover handlers use SetCurrentValue, which keeps this
            // binding.
            Binding popoutBinding = new Binding("PopOutDistance");
            popoutBinding.Source = this;
            popoutBinding.Mode = BindingMode.OneWay;
            popoutBinding.Converter = new PopOutTranslationConverter();
            popoutBinding.ConverterParameter = midAngle;

            BindingOperations.SetBinding(pieSlice, ModelUIElement3D.TransformProperty, popoutBinding);
            // Slices are added after the kept first child, which is why CreatePie removes from
            // index 1.
            mainViewport.Children.Add(pieSlice);

            //创建text显示饼图的百分比
            double offsetX = 0;
            double offsetY = 0;
            double height = 0;
            // This TextBlock is measured only to size the label offset; DrawTextHorizontal builds
            // its own TextBlock.
            TextBlock TB = new TextBlock();
            // P0 formats the value as a whole percent in the current culture, so 0.25 shows as 25
            // with the culture's percent sign.
            TB.Text = String.Format("{0:P0}", percent);
            TB.Measure(new Size(100, 30));

            // A label with negative X or Y is pushed further out by a fraction of its measured
            // size. A label with positive X or Y moves 1 unit out.
            if (percentPoint.X < 0)
            {
                offsetX = percentPoint.X - (TB.DesiredSize.Width / 3.4);
            }
            else
            {
                offsetX = percentPoint.X + 1;
            }
            if (percentPoint.Y < 0)
            {
                offsetY = percentPoint.Y - (TB.DesiredSize.Height / 3.4);
            }
            else
            {
                offsetY = percentPoint.Y + 1;
            }
            // The offsets are truncated to int, so 14.9 becomes 14 and -14.9 becomes -14.
            DrawTextHorizontal((int)offsetX, (int)offsetY, TB.Text, out height, popoutPoint);

            return pieSlice;
        }

        /*******************************************************/
        /*画饼图百分比数字
         * 参数：offsetX,offsetY：起始x,y轴点
         *       text：要书写的内容
         *       PopOutPoint：突出显示的位置；
         *       height：height的长度
        ********************************************************/
        private void DrawTextHorizontal(int offsetX, int offsetY, string text, out double height, Point PopOutPoint)
        {
            // Builds a flat quad that carries the text as a VisualBrush texture. The text's colour
            // and size stay bound to this control's Foreground and FontSize.
            ModelVisual3D BillboardModel = new ModelVisual3D();
            GeometryModel3D BillboardMesh = new GeometryModel3D();
            DiffuseMaterial BillboardMaterial = new DiffuseMaterial();
            VisualBrush BillBoardBrush = new VisualBrush();
            TextBlock txtElement = new TextBlock();
            txtElement.TextWrapping = System.Windows.TextWrapping.WrapWithOverflow;
            txtElement.Text = text;
            // The quad's size comes from this measurement, which is taken before the Foreground
            // and FontSize bindings below are set.
            txtElement.Measure(new Size(100, 30));
            txtElement.Height = txtElement.DesiredSize.Height;
            txtElement.Width = txtElement.DesiredSize.Width;
            //文字前景色
            Binding FGBinding = new Binding("Foreground");
            FGBinding.Source = this;
            txtElement.SetBinding(TextBlock.ForegroundProperty, FGBinding);

            //文字字体大小
            Binding FontSBinding = new Binding("FontSize");
            FontSBinding.Source = this;
            txtElement.SetBinding(TextBlock.FontSizeProperty, FontSBinding);
            BillBoardBrush.Visual = txtElement;
            BillboardMaterial.Brush = BillBoardBrush;
            BillboardMesh.Material = BillboardMaterial;
            MeshGeometry3D triangleMesh = new MeshGeometry3D();
            BillboardMesh.Geometry = triangleMesh;
            // Text is scaled at a quarter model unit per pixel, so a 40 by 16 text block gives a
            // 10 by 4 quad.
            height = txtElement.DesiredSize.Height / 4;
            double width = txtElement.DesiredSize.Width / 4;

            //如果坐标是是负数，进行位置的调整，使数据显示在扇形的正中间
            if (offsetX + width < 0)
            {
                offsetX = offsetX - 1;
            }
            if (offsetY + height < 0)
            {
                offsetY = offsetY - 2;
            }
            triangleMesh.Positions.Add(new Point3D(offsetX, offsetY, 0));
            triangleMesh.Positions.Add(new Point3D(offsetX + width, offsetY, 0));
            triangleMesh.Positions.Add(new Point3D(offsetX, offsetY + height, 0));
            triangleMesh.Positions.Add(new Point3D(offsetX + width, offsetY + height, 0));
            CreateTriangleIndices(triangleMesh, 0, 1, 2);
            CreateTriangleIndices(triangleMesh, 1, 3, 2);
            // Texture V runs downward while model Y runs up, so the bottom corners take V = 1 and
            // the text appears upright.
            triangleMesh.TextureCoordinates.Add(new Point(0, 1));
            triangleMesh.TextureCoordinates.Add(new Point(1, 1));
            triangleMesh.TextureCoordinates.Add(new Point(0, 0));
            triangleMesh.TextureCoordinates.Add(new Point(1, 0));
            BillboardModel.Content = BillboardMesh;

            //与饼图主体表面突出位置一样；
            BillboardModel.Transform = new TranslateTransform3D(PopOutPoint.X, PopOutPoint.Y, 0);
            // Labels share the viewport's children with slices, so CreatePie's removal clears them
            // as well.
            mainViewport.Children.Add(BillboardModel);
        }
        //向三维几何模型添加一个三角形的三个顶点索引
        private static void CreateTriangleIndices(MeshGeometry3D mg, int index0, int index1, int index2)
        {
            // The index order sets the triangle's winding, and WPF treats counter-clockwise
            // triangles as front faces.
            mg.TriangleIndices.Add(index0);
            mg.TriangleIndices.Add(index1);
            mg.TriangleIndices.Add(index2);
        }

        //鼠标事件
        void pieSlice_MouseLeave(object sender, MouseEventArgs e)
        {
            // Drops the Z lift and keeps the current X and Y offset. It then rebuilds a plain
            // diffuse material from the brush that MouseEnter placed first in its group.
            ModelUIElement3D pieSlice = sender as ModelUIElement3D;
            pieSlice.SetCurrentValue(ModelUIElement3D.TransformProperty, new TranslateTransform3D(pieSlice.Transform.Value.OffsetX, pieSlice.Transform.Value.OffsetY, 0));
            // Expects MouseEnter to have run, since only then is the material a MaterialGroup.
            MaterialGroup Mygroup = ((GeometryModel3D)pieSlice.Model).Material as MaterialGroup;
            //鼠标离开时恢复原材质
            DiffuseMaterial diffuse = new DiffuseMaterial(((DiffuseMaterial)Mygroup.Children[0]).Brush);
            ((GeometryModel3D)pieSlice.Model).Material = diffuse;

        }

        //鼠标事件
        void pieSlice_MouseEnter(object sender, MouseEventArgs e)
        {
            ModelUIElement3D pieSlice = sender as ModelUIElement3D;
            // Lifts the slice 3 units toward +Z and wraps its brush in diffuse, white specular and
            // emissive materials. MouseLeave and MouseDown expect the diffuse material to stay at
            // Children[0]. The lift is set as the current value, so the PopOutDistance binding stays.
            pieSlice.SetCurrentValue(ModelUIElement3D.TransformProperty, new TranslateTransform3D(pieSlice.Transform.Value.OffsetX, pieSlice.Transform.Value.OffsetY, 3));
            MaterialGroup material = new MaterialGroup();
            // The brush is read from the plain diffuse material, so this expects the slice not to
            // be lifted already.
            material.Children.Add(new DiffuseMaterial((((GeometryModel3D)pieSlice.Model).Material as DiffuseMaterial).Brush));
            material.Children.Add(new SpecularMaterial(Brushes.White, 10));
            material.Children.Add(new EmissiveMaterial((((GeometryModel3D)pieSlice.Model).Material as DiffuseMaterial).Brush));
            ((GeometryModel3D)pieSlice.Model).Material = material;

        }

        //鼠标点击
        void pieSlice_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the same lift and materials as hovering, using an OffsetZ of exactly 3 to
            // tell whether the slice is lifted. Unlike the hover handlers, it sets Transform
            // directly, which replaces the PopOutDistance binding.
            ModelUIElement3D pieSlice = sender as ModelUIElement3D;
            if (pieSlice.Transform.Value.OffsetZ == 3)
            {
                pieSlice.Transform = new TranslateTransform3D(pieSlice.Transform.Value.OffsetX, pieSlice.Transform.Value.OffsetY, 0);
                MaterialGroup Mygroup = ((GeometryModel3D)pieSlice.Model).Material as MaterialGroup;
                DiffuseMaterial diffuse = new DiffuseMaterial(((DiffuseMaterial)Mygroup.Children[0]).Brush);
                //点击取消时
                ((GeometryModel3D)pieSlice.Model).Material = diffuse;

            }
            else
            {
                pieSlice.Transform = new TranslateTransform3D(pieSlice.Transform.Value.OffsetX, pieSlice.Transform.Value.OffsetY, 3);
                MaterialGroup material = new MaterialGroup();
                material.Children.Add(new DiffuseMaterial((((GeometryModel3D)pieSlice.Model).Material as DiffuseMaterial).Brush));
                material.Children.Add(new SpecularMaterial(Brushes.White, 10));
                material.Children.Add(new EmissiveMaterial((((GeometryModel3D)pieSlice.Model).Material as DiffuseMaterial).Brush));
                ((GeometryModel3D)pieSlice.Model).Material = material;
            }
        }


        #endregion

    }

    #region 转换器类
    //百分比表达式转换器
    public class PercentADoubleConverter : IValueConverter
    {
        /// <summary>
        /// Any system exception during conversion, such as one from unparsable text, returns 0
        /// instead of failing the binding. A null Result also converts to 0.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return Convert.ToDouble(value);
            }
            catch (System.SystemException)
            {
                return 0D;
            }

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Turns PopOutDistance into a translation along the slice's middle angle. The parameter is
    /// midAngle in radians, supplied by CreateSlice.
    /// </summary>
    public class PopOutTranslationConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            double distance = (double)value;
            double angle = (double)parameter;
            // Uses the same formula as popoutPoint: distance 2 at π/4 gives about (1.41, -1.41,
            // 0).
            Point point = new Point(distance * Math.Sin(angle), -distance * Math.Cos(angle));
            Transform3D transform = new TranslateTransform3D(point.X, point.Y, 0);

            return transform;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Places the template's camera 60 units back from the pie's centre along the look direction,
    /// so that it sees the whole pie (radius 20) from any LookDirection.
    /// </summary>
    public class LookDirectionPositionConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Vector3D direction = (Vector3D)value;
            // Example: the default (0,1,-1) normalizes to about (0, 0.707, -0.707) and becomes (0,
            // -42.4, 42.4), which is 60 units from the origin.
            direction.Normalize();
            return (Point3D)(direction * -60);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    #endregion
}
