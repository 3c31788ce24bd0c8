/*
 * Draws one horizontal bar and a text label for the first Y value of the series, without calling
 * the base column drawing. The bar is dark red when that value is above the Y1 of the surface's
 * first annotation, provided that annotation is a VerticalLineAnnotation, and green otherwise.
 */
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Drawing.Common;

namespace SpectrumAnalysis.UI.Charts.Series
{
    public class AmplitudeColumnRenderableSeries : FastColumnRenderableSeries
    {
        private readonly SolidColorBrush _aboveThresholdBrush = new SolidColorBrush(Colors.DarkRed);
        private readonly SolidColorBrush _belowThresholdBrush = new SolidColorBrush(Colors.Green);

        protected override void InternalDraw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            if (renderContext == null || renderPassData == null)
            {
                return;
            }

            var pointSeries = renderPassData.PointSeries;
            if (pointSeries.Count == 0)
            {
                return;
            }

            // Find annotation
            var dAnnotation = this.GetParentSurface().Annotations[0] as VerticalLineAnnotation;
            // If the first annotation is not a VerticalLineAnnotation, threshold is null and the
            // comparison below is false, so the bar is green.
            var threshold = (double?)dAnnotation?.Y1;

            // draw rectangles for the first point
            var yCoordCalc = renderPassData.YCoordinateCalculator;

            using (var circlebrush = renderContext.CreateBrush(
                pointSeries.YValues[0] > threshold
                ? _aboveThresholdBrush : _belowThresholdBrush))
            {
                // The bar spans from (0,0) to (y pixel coordinate of the value, 40), so its width
                // follows the value's Y coordinate and its height is 40 pixels.
                renderContext.FillRectangle(
                    circlebrush,
                    new Point(yCoordCalc.GetCoordinate(pointSeries.YValues[0]), 40),
                    new Point(0, 0),
                    0);
            }

            // The value is printed in white, 12 point, inside a 40 by 40 box at the top-right
            // corner of the viewport.
            renderContext.DrawText(
                new Rect(
                    renderContext.ViewportSize.Width - 40,
                    0,
                    40,
                    40),
                Colors.White,
                12,
                $"{pointSeries.YValues[0]}",
                FontFamily,
                FontWeight,
                FontStyle);
        }
    }
}
