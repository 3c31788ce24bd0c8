// Stand-in for the SciChart WPF charting library (a renderer, not served): the surface, series,
// axes, annotations, modifiers, palette providers and render contexts that the UI names. The
// surface holds what is bound to it and maps the mouse onto its axes; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility;
using SciChart.Drawing.Common;

namespace SciChart.Charting.ChartModifiers
{
    public interface IChartModifier
    {
    }

    /// <summary>
    /// The data values under the mouse; the surface updates them as the mouse moves over it.
    /// </summary>
    public class AxisInfo
    {
        public IComparable DataValue { get; set; } = 0d;
    }

    /// <summary>
    /// In this stub the cursor modifier only holds the values the surface writes into it.
    /// SciChart's CursorModifier handles the mouse itself and draws a crosshair with tooltips.
    /// </summary>
    public class CursorModifier : IChartModifier
    {
        public bool IsEnabled { get; set; } = true;
        public AxisInfo XAxisInfo { get; } = new AxisInfo();
        public AxisInfo YAxisInfo { get; } = new AxisInfo();
    }
}

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// A chart: the series, axes, annotations and modifiers bound to it. Series and annotations
    /// given in XAML become its logical children, so their bindings see its DataContext. Its
    /// transparent background takes the mouse.
    /// </summary>
    public class SciChartSurface : Control
    {
        public static readonly DependencyProperty RenderableSeriesProperty = CollectionProperty(nameof(RenderableSeries));
        public static readonly DependencyProperty AnnotationsProperty = CollectionProperty(nameof(Annotations));
        public static readonly DependencyProperty ChartModifiersProperty = CollectionProperty(nameof(ChartModifiers));
        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(nameof(XAxes), typeof(IReadOnlyList<IAxisViewModel>), typeof(SciChartSurface));
        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(nameof(YAxes), typeof(IReadOnlyList<IAxisViewModel>), typeof(SciChartSurface));

        public SciChartSurface()
        {
            RenderableSeries = new ObservableCollection<object>();
            Annotations = new ObservableCollection<object>();
            ChartModifiers = new ObservableCollection<object>();
            Background = Brushes.Transparent;
        }

        public IList RenderableSeries { get => (IList)GetValue(RenderableSeriesProperty); set => SetValue(RenderableSeriesProperty, value); }
        public IList Annotations { get => (IList)GetValue(AnnotationsProperty); set => SetValue(AnnotationsProperty, value); }
        public IList ChartModifiers { get => (IList)GetValue(ChartModifiersProperty); set => SetValue(ChartModifiersProperty, value); }
        public IReadOnlyList<IAxisViewModel> XAxes { get => (IReadOnlyList<IAxisViewModel>)GetValue(XAxesProperty); set => SetValue(XAxesProperty, value); }
        public IReadOnlyList<IAxisViewModel> YAxes { get => (IReadOnlyList<IAxisViewModel>)GetValue(YAxesProperty); set => SetValue(YAxesProperty, value); }
        public object ModifierSurface => this;

        /// <summary>
        /// Fills the surface with its background, so that hit testing finds it.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawing here only fills the background. SciChart's surface also renders its axes,
            // series and annotations.
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        /// <summary>
        /// Gives the first axes the surface's size and sets each enabled cursor modifier's values
        /// to the data under the mouse. Axes without a visible range have no data to give.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (XAxes?.FirstOrDefault() is not NumericAxisViewModel { VisibleRange: not null } xAxis
                || YAxes?.FirstOrDefault() is not NumericAxisViewModel { VisibleRange: not null } yAxis)
            {
                return;
            }

            xAxis.Place(ActualWidth, false);
            yAxis.Place(ActualHeight, true);
            var position = e.GetPosition(this);
            foreach (var cursor in ChartModifiers.OfType<CursorModifier>().Where(modifier => modifier.IsEnabled))
            {
                cursor.XAxisInfo.DataValue = xAxis.GetCurrentCoordinateCalculator().GetDataValue(position.X);
                cursor.YAxisInfo.DataValue = yAxis.GetCurrentCoordinateCalculator().GetDataValue(position.Y);
            }
        }

        private static DependencyProperty CollectionProperty(string name) =>
            DependencyProperty.Register(name, typeof(IList), typeof(SciChartSurface), new PropertyMetadata(null, OnCollectionChanged));

        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (SciChartSurface)d;
            if (e.NewValue is INotifyCollectionChanged items)
            {
                items.CollectionChanged += (_, args) => surface.Adopt(args.NewItems);
            }

            surface.Adopt(e.NewValue as IList);
        }

        private void Adopt(IList items)
        {
            foreach (var item in items ?? Array.Empty<object>())
            {
                if (item is FrameworkElement element && element.Parent == null)
                {
                    AddLogicalChild(element);
                }
            }
        }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment
    {
        Left,
        Bottom
    }

    public enum AutoRange
    {
        Always
    }

    public interface ICoordinateCalculator<T>
    {
        double GetCoordinate(T dataValue);
        T GetDataValue(double pixelCoordinate);
    }
}

namespace SciChart.Charting.Visuals.Annotations
{
    public enum HorizontalAnchorPoint
    {
        Center
    }

    public enum LabelPlacement
    {
        BottomRight
    }

    public class VerticalLineAnnotation : FrameworkElement
    {
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register(nameof(Y1), typeof(IComparable), typeof(VerticalLineAnnotation));

        public IComparable Y1 { get => (IComparable)GetValue(Y1Property); set => SetValue(Y1Property, value); }
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public class EllipsePointMarker
    {
        public Color Stroke { get; set; }
        public Color Fill { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace SciChart.Charting.Visuals.PaletteProviders
{
    public interface IFillPaletteProvider
    {
        Brush OverrideFillBrush(RenderableSeries.IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }

    public interface IStrokePaletteProvider
    {
        Color? OverrideStrokeColor(RenderableSeries.IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; }
    }

    public class HeatmapColorPalette
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public ObservableCollection<GradientStop> GradientStops { get; set; } = new ObservableCollection<GradientStop>();
    }

    /// <summary>
    /// A series placed on a surface. The renderer would draw it with each frame's data; the
    /// stand-in draws nothing, so it never does.
    /// </summary>
    public abstract class BaseRenderableSeries : Control, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries));

        public IDataSeries DataSeries { get => (IDataSeries)GetValue(DataSeriesProperty); set => SetValue(DataSeriesProperty, value); }
    }

    public class FastColumnRenderableSeries : BaseRenderableSeries
    {
        public Visuals.SciChartSurface GetParentSurface() => Parent as Visuals.SciChartSurface;

        /// <summary>
        /// Draws nothing in this stub, unlike SciChart, where this method draws the columns.
        /// </summary>
        protected virtual void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
        }
    }

    public class FastUniformHeatmapRenderableSeries : BaseRenderableSeries
    {
        public HeatmapColorPalette ColorMap { get; set; }
    }

    public class CustomRenderableSeries : BaseRenderableSeries
    {
        /// <summary>
        /// A fill or a stroke palette provider.
        /// </summary>
        public object PaletteProvider { get; set; }
        public IAxisViewModel YAxis { get; set; }
        public IRenderPassData CurrentRenderPassData { get; set; }

        /// <summary>
        /// Always reports no hit in this stub, whereas SciChart checks the series' points near the
        /// given point.
        /// </summary>
        public virtual HitTestInfo HitTest(Point rawPoint, double hitTestRadius, bool interpolate = false) => HitTestInfo.Empty;

        protected virtual void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
        }
    }
}

namespace SciChart.Drawing.Common
{
    public interface IBrush2D : IDisposable
    {
    }

    public interface IPen2D : IDisposable
    {
    }

    public interface IPointSeries
    {
        int Count { get; }
        IList<double> YValues { get; }
    }

    public interface IRenderPassData
    {
        IPointSeries PointSeries { get; }
        ICoordinateCalculator<double> XCoordinateCalculator { get; }
        ICoordinateCalculator<double> YCoordinateCalculator { get; }
    }

    public interface IRenderContext2D
    {
        Size ViewportSize { get; }
        IBrush2D CreateBrush(Brush brush, double opacity = 1);
        IBrush2D CreateBrush(Color color, double opacity = 1);
        IPen2D CreatePen(Color color);
        void FillRectangle(IBrush2D brush, Point pt1, Point pt2, double gradientRotationAngle = 0);
        void DrawQuad(IPen2D pen, Point pt1, Point pt2);
        void DrawText(Rect dstBoundingRect, Color foreColor, float fontSize, string text, FontFamily fontFamily, FontWeight fontWeight, FontStyle fontStyle);
    }
}

namespace SciChart.Core.Utility
{
    public struct HitTestInfo
    {
        public static readonly HitTestInfo Empty = new HitTestInfo();

        public IComparable XValue { get; set; }
        public IComparable YValue { get; set; }
        public Point HitTestPoint { get; set; }
        public bool IsHit { get; set; }
        public bool IsVerticalHit { get; set; }
    }
}
