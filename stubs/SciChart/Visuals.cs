// Stand-in for the SciChart WPF charting library (a renderer, not served): the surface, series,
// axes, annotations, modifiers, palette providers and render contexts that the UI names. The
// surface holds what is bound to it; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Core.Utility;
using SciChart.Data.Model;
using SciChart.Drawing.Common;

namespace SciChart.Charting.ChartModifiers
{
    public interface IChartModifier
    {
        bool IsEnabled { get; set; }
    }

    /// <summary>
    /// The data values under the mouse; the surface updates them as the mouse moves over it.
    /// </summary>
    public class AxisInfo
    {
        public IComparable DataValue { get; set; } = 0d;
    }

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
    /// given in XAML become its logical children, so their bindings see its DataContext.
    /// </summary>
    public class SciChartSurface : Control, ISciChartSurface
    {
        public static readonly DependencyProperty RenderableSeriesProperty = CollectionProperty(nameof(RenderableSeries));
        public static readonly DependencyProperty AnnotationsProperty = CollectionProperty(nameof(Annotations));
        public static readonly DependencyProperty ChartModifiersProperty = CollectionProperty(nameof(ChartModifiers));
        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(nameof(XAxes), typeof(IReadOnlyList<IAxis>), typeof(SciChartSurface));
        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(nameof(YAxes), typeof(IReadOnlyList<IAxis>), typeof(SciChartSurface));

        public SciChartSurface()
        {
            RenderableSeries = new ObservableCollection<object>();
            Annotations = new ObservableCollection<object>();
            ChartModifiers = new ObservableCollection<object>();
        }

        public IList RenderableSeries { get => (IList)GetValue(RenderableSeriesProperty); set => SetValue(RenderableSeriesProperty, value); }
        public IList Annotations { get => (IList)GetValue(AnnotationsProperty); set => SetValue(AnnotationsProperty, value); }
        public IList ChartModifiers { get => (IList)GetValue(ChartModifiersProperty); set => SetValue(ChartModifiersProperty, value); }
        public IReadOnlyList<IAxis> XAxes { get => (IReadOnlyList<IAxis>)GetValue(XAxesProperty); set => SetValue(XAxesProperty, value); }
        public IReadOnlyList<IAxis> YAxes { get => (IReadOnlyList<IAxis>)GetValue(YAxesProperty); set => SetValue(YAxesProperty, value); }
        public object ModifierSurface => this;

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

    public interface ISciChartSurface
    {
        IList Annotations { get; }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment
    {
        Right,
        Left,
        Top,
        Bottom
    }

    public enum AutoRange
    {
        Once,
        Always,
        Never
    }

    public interface IAxis
    {
        IRange VisibleRange { get; }
        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();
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
        Left,
        Center,
        Right
    }

    public enum LabelPlacement
    {
        Auto,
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
    public interface IPaletteProvider
    {
        void OnBeginSeriesDraw(RenderableSeries.IRenderableSeries rSeries);
    }

    public interface IFillPaletteProvider : IPaletteProvider
    {
        Brush OverrideFillBrush(RenderableSeries.IRenderableSeries rSeries, int index, IPointMetadata metadata);
    }

    public interface IStrokePaletteProvider : IPaletteProvider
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
        public ObservableCollection<GradientStop> GradientStops { get; set; }
    }

    /// <summary>
    /// A series placed on a surface. The renderer would call Draw with each frame's data; the
    /// stand-in draws nothing, so it never does.
    /// </summary>
    public abstract class BaseRenderableSeries : Control, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries));

        public IDataSeries DataSeries { get => (IDataSeries)GetValue(DataSeriesProperty); set => SetValue(DataSeriesProperty, value); }
        public IPaletteProvider PaletteProvider { get; set; }
        public IAxis YAxis { get; set; }
        public IRenderPassData CurrentRenderPassData { get; set; }

        public Visuals.ISciChartSurface GetParentSurface() => Parent as Visuals.ISciChartSurface;

        public virtual HitTestInfo HitTest(Point rawPoint, double hitTestRadius, bool interpolate = false) => HitTestInfo.Empty;

        protected virtual void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
        }
    }

    public class FastColumnRenderableSeries : BaseRenderableSeries
    {
        protected override void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData) => InternalDraw(renderContext, renderPassData);

        protected virtual void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
        }
    }

    public class CustomRenderableSeries : BaseRenderableSeries
    {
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
