// Stand-in for the SciChart WPF charting library (a renderer, not served): the view models of
// series, axes, annotations and modifiers, which hold their properties and notify changes.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace SciChart.Charting
{
    /// <summary>
    /// This stub defines only YDirection, so it is the enum's zero value here. SciChart's
    /// XyDirection also has XDirection and XYDirection.
    /// </summary>
    public enum XyDirection
    {
        YDirection
    }
}

namespace SciChart.Charting.Model.ChartSeries
{
    public interface IRenderableSeriesViewModel : INotifyPropertyChanged
    {
        IDataSeries DataSeries { get; set; }
    }

    public abstract class BaseRenderableSeriesViewModel : BindableObject, IRenderableSeriesViewModel
    {
        private bool _antiAliasing;
        private IDataSeries _dataSeries;
        private bool _isVisible = true;
        private Color _stroke;
        private int _strokeThickness;

        public bool AntiAliasing { get => _antiAliasing; set => Set(ref _antiAliasing, value, nameof(AntiAliasing)); }
        public IDataSeries DataSeries { get => _dataSeries; set => Set(ref _dataSeries, value, nameof(DataSeries)); }
        public bool IsVisible { get => _isVisible; set => Set(ref _isVisible, value, nameof(IsVisible)); }
        public Color Stroke { get => _stroke; set => Set(ref _stroke, value, nameof(Stroke)); }
        public int StrokeThickness { get => _strokeThickness; set => Set(ref _strokeThickness, value, nameof(StrokeThickness)); }
    }

    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
    }

    public class XyScatterRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        private EllipsePointMarker _pointMarker;

        public EllipsePointMarker PointMarker { get => _pointMarker; set => Set(ref _pointMarker, value, nameof(PointMarker)); }
    }

    public class MountainRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        private Brush _fill;
        private IFillPaletteProvider _paletteProvider;
        private double _zeroLineY;

        public Brush Fill { get => _fill; set => Set(ref _fill, value, nameof(Fill)); }
        public IFillPaletteProvider PaletteProvider { get => _paletteProvider; set => Set(ref _paletteProvider, value, nameof(PaletteProvider)); }
        public double ZeroLineY { get => _zeroLineY; set => Set(ref _zeroLineY, value, nameof(ZeroLineY)); }
    }

    public class UniformHeatmapRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        private HeatmapColorPalette _colorMap;

        public HeatmapColorPalette ColorMap { get => _colorMap; set => Set(ref _colorMap, value, nameof(ColorMap)); }
    }

    /// <summary>
    /// A surface takes the axis view models bound to it as its axes.
    /// </summary>
    public interface IAxisViewModel : INotifyPropertyChanged
    {
        DoubleRange VisibleRange { get; set; }
        DoubleRange VisibleRangeLimit { get; set; }
        AutoRange AutoRange { get; set; }
        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();
    }

    public class NumericAxisViewModel : BindableObject, IAxisViewModel
    {
        private AutoRange _autoRange;
        private AxisAlignment _axisAlignment;
        private Color _axisBandsFill;
        private string _axisTitle;
        private bool _drawMajorBands = true;
        private bool _drawMinorGridLines = true;
        private bool _flipCoordinates;
        private DoubleRange _visibleRange;
        private DoubleRange _visibleRangeLimit;
        private double _length;
        private bool _isVertical;

        public AutoRange AutoRange { get => _autoRange; set => Set(ref _autoRange, value, nameof(AutoRange)); }
        public AxisAlignment AxisAlignment { get => _axisAlignment; set => Set(ref _axisAlignment, value, nameof(AxisAlignment)); }
        public Color AxisBandsFill { get => _axisBandsFill; set => Set(ref _axisBandsFill, value, nameof(AxisBandsFill)); }
        public string AxisTitle { get => _axisTitle; set => Set(ref _axisTitle, value, nameof(AxisTitle)); }
        public bool DrawMajorBands { get => _drawMajorBands; set => Set(ref _drawMajorBands, value, nameof(DrawMajorBands)); }
        public bool DrawMinorGridLines { get => _drawMinorGridLines; set => Set(ref _drawMinorGridLines, value, nameof(DrawMinorGridLines)); }
        public bool FlipCoordinates { get => _flipCoordinates; set => Set(ref _flipCoordinates, value, nameof(FlipCoordinates)); }
        public DoubleRange VisibleRange { get => _visibleRange; set => Set(ref _visibleRange, value, nameof(VisibleRange)); }
        public DoubleRange VisibleRangeLimit { get => _visibleRangeLimit; set => Set(ref _visibleRangeLimit, value, nameof(VisibleRangeLimit)); }

        /// <summary>
        /// Maps pixels across the surface's width (or down its height) onto the visible range. Y
        /// pixels grow downwards, so a vertical axis runs upwards unless its coordinates are
        /// flipped.
        /// </summary>
        public ICoordinateCalculator<double> GetCurrentCoordinateCalculator() => new LinearCalculator(VisibleRange, _length, _isVertical != FlipCoordinates);

        /// <summary>
        /// Set by the surface that shows this axis: its length in pixels, and whether it runs down
        /// the surface.
        /// </summary>
        internal void Place(double length, bool isVertical)
        {
            _length = length;
            _isVertical = isVertical;
        }

        private sealed class LinearCalculator : ICoordinateCalculator<double>
        {
            private readonly DoubleRange _range;
            private readonly double _length;
            private readonly bool _reversed;

            public LinearCalculator(DoubleRange range, double length, bool reversed)
            {
                _range = range;
                _length = length;
                _reversed = reversed;
            }

            public double GetCoordinate(double dataValue)
            {
                var fraction = (dataValue - _range.Min) / (_range.Max - _range.Min);
                return (_reversed ? 1 - fraction : fraction) * _length;
            }

            public double GetDataValue(double pixelCoordinate)
            {
                var fraction = pixelCoordinate / _length;
                return _range.Min + (_reversed ? 1 - fraction : fraction) * (_range.Max - _range.Min);
            }
        }
    }

    public interface IAnnotationViewModel : INotifyPropertyChanged
    {
        bool IsHidden { get; set; }
        IComparable Y1 { get; set; }
    }

    public abstract class AnnotationViewModel : BindableObject, IAnnotationViewModel
    {
        private bool _isHidden;
        private IComparable _y1;

        public bool IsHidden { get => _isHidden; set => Set(ref _isHidden, value, nameof(IsHidden)); }
        public IComparable Y1 { get => _y1; set => Set(ref _y1, value, nameof(Y1)); }
    }

    public class TextAnnotationViewModel : AnnotationViewModel
    {
        private double _fontSize;
        private HorizontalAnchorPoint _horizontalAnchorPoint;
        private string _text;
        private IComparable _x1;

        public double FontSize { get => _fontSize; set => Set(ref _fontSize, value, nameof(FontSize)); }
        public HorizontalAnchorPoint HorizontalAnchorPoint { get => _horizontalAnchorPoint; set => Set(ref _horizontalAnchorPoint, value, nameof(HorizontalAnchorPoint)); }
        public string Text { get => _text; set => Set(ref _text, value, nameof(Text)); }
        public IComparable X1 { get => _x1; set => Set(ref _x1, value, nameof(X1)); }
    }

    public class HorizontalLineAnnotationViewModel : AnnotationViewModel
    {
        private XyDirection _dragDirections;
        private HorizontalAlignment _horizontalAlignment;
        private bool _isEditable;
        private LabelPlacement _labelPlacement;
        private string _labelTextFormatting;
        private bool _showLabel;
        private Color _stroke;
        private double _yDragStep;

        public XyDirection DragDirections { get => _dragDirections; set => Set(ref _dragDirections, value, nameof(DragDirections)); }
        public HorizontalAlignment HorizontalAlignment { get => _horizontalAlignment; set => Set(ref _horizontalAlignment, value, nameof(HorizontalAlignment)); }
        public bool IsEditable { get => _isEditable; set => Set(ref _isEditable, value, nameof(IsEditable)); }
        public LabelPlacement LabelPlacement { get => _labelPlacement; set => Set(ref _labelPlacement, value, nameof(LabelPlacement)); }
        public string LabelTextFormatting { get => _labelTextFormatting; set => Set(ref _labelTextFormatting, value, nameof(LabelTextFormatting)); }
        public bool ShowLabel { get => _showLabel; set => Set(ref _showLabel, value, nameof(ShowLabel)); }
        public Color Stroke { get => _stroke; set => Set(ref _stroke, value, nameof(Stroke)); }
        public double YDragStep { get => _yDragStep; set => Set(ref _yDragStep, value, nameof(YDragStep)); }
    }
}
