/*
 * Abstract base for a chart's bindable state: collections of series, axes, annotations, modifiers
 * and context menu items that a chart view can bind to. It also holds commands for resetting zoom
 * and handling mouse-up. ShowCrosshairs works through whatever CursorModifier sits in
 * ChartModifiers. ResetZoom snaps each first axis back to its range limit, so subclasses must add
 * their axes and set their limits before a reset has any effect.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Data.Model;
using SpectrumAnalysis.Core;
using SpectrumAnalysis.UI.Utils;

namespace SpectrumAnalysis.UI.Charts.ViewModels
{
    public abstract class ChartViewModel : BindableObject
    {
        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeries { get; } = new ObservableCollection<IRenderableSeriesViewModel>();
        public ObservableCollection<IAxisViewModel> XAxes { get; } = new ObservableCollection<IAxisViewModel>();
        public ObservableCollection<IAxisViewModel> YAxes { get; } = new ObservableCollection<IAxisViewModel>();
        public ObservableCollection<IAnnotationViewModel> Annotations { get; } = new ObservableCollection<IAnnotationViewModel>();
        /// <summary>
        /// Every instance starts with one CursorModifier, which is the modifier ShowCrosshairs
        /// looks for and toggles.
        /// </summary>
        public ObservableCollection<IChartModifier> ChartModifiers { get; } = new ObservableCollection<IChartModifier> { new CursorModifier() };
        public ObservableCollection<MenuItem> ContextMenuItems { get; } = new ObservableCollection<MenuItem>();

        public abstract string Name { get; }

        public virtual bool IsVisible { get; set; } = true;

        private bool _showCrosshairs = true;

        private ICommand? _mouseUpCommand;
        private ICommand? _resetZoomCommand;

        /// <summary>
        /// Each command is built on first read and cached, so a binding always gets the same
        /// instance.
        /// </summary>
        public ICommand ResetZoomCommand => _resetZoomCommand ?? (_resetZoomCommand =
            new RelayCommand(_ => ResetZoom()));

        public ICommand MouseUpCommand => _mouseUpCommand ?? (_mouseUpCommand =
            new RelayCommand(OnMouseUp));

        /// <summary>
        /// Stores the flag, then enables or disables the first CursorModifier found;
        /// PropertyChanged is raised only when such a modifier exists in ChartModifiers.
        /// </summary>
        public bool ShowCrosshairs
        {
            get => _showCrosshairs;
            set
            {
                _showCrosshairs = value;
                foreach (var modifier in ChartModifiers)
                {
                    if (modifier is CursorModifier cursor)
                    {
                        cursor.IsEnabled = _showCrosshairs;
                        OnPropertyChanged(nameof(ShowCrosshairs));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Default does nothing; subclasses override it to react to the MouseUpCommand argument.
        /// </summary>
        public virtual void OnMouseUp(object eventArgs)
        {
        }

        /// <summary>
        /// Only the first X axis and the first Y axis are reset, each by copying its
        /// VisibleRangeLimit into VisibleRange; an empty axis collection is skipped.
        /// </summary>
        protected virtual void ResetZoom()
        {
            if (XAxes.Count > 0)
            {
                XAxes[0].VisibleRange = XAxes[0].VisibleRangeLimit;
            }

            if (YAxes.Count > 0)
            {
                YAxes[0].VisibleRange = YAxes[0].VisibleRangeLimit;
            }
        }
    }
}
