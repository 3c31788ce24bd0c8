/*
 * Draws each point of an XYZ series as a filled column and finds the column under the cursor. X is
 * the column's centre, Z is its width in data units and Y is its top. Draw maps both edges and the
 * top to pixels through the current render pass's coordinate calculators. It takes per-point
 * colours from the palette provider when the provider implements the matching interface. HitTest
 * reuses the calculators from the last render pass, picks the point nearest in X, then tests the
 * cursor against that column.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility;
using SciChart.Drawing.Common;
using System;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace SpectrumAnalysis.UI.Charts.Series
{
    public class ColumnBandRenderableSeries : CustomRenderableSeries
    {
        /// <summary>
        /// Runs the base drawing first; the columns are drawn only when the series holds double X,
        /// Y and Z values and has at least one point.
        /// </summary>
        protected override void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            base.Draw(renderContext, renderPassData);

            if (!(DataSeries is XyzDataSeries<double, double, double> dataSeries) || dataSeries.Count == 0 || renderContext == null || renderPassData == null)
            {
                return;
            }

            var xCalc = renderPassData.XCoordinateCalculator;
            var yCalc = renderPassData.YCoordinateCalculator;

            // Either cast gives null when the provider lacks that interface, and the
            // null-conditional calls below then fall back to green.
            IStrokePaletteProvider strokePalette = this.PaletteProvider as IStrokePaletteProvider;
            IFillPaletteProvider fillPalette = this.PaletteProvider as IFillPaletteProvider;

            for (int i = 0; i < DataSeries.Count; i++)
            {
                double xVal = dataSeries.XValues[i];
                double yVal = dataSeries.YValues[i];
                double wVal = dataSeries.ZValues[i];
                // Z is the full width, so each edge sits half of it from X: X 100 with Z 20 gives
                // edges at data 90 and 110.
                double leftCoord = xCalc.GetCoordinate(xVal - wVal / 2);
                double rightCoord = xCalc.GetCoordinate(xVal + wVal / 2);
                double topCoord = yCalc.GetCoordinate(yVal);
                // The bottom sits 5 Y units below the visible minimum, so the column always
                // reaches past the plot's lower edge.
                double bottomCoord = yCalc.GetCoordinate((double)YAxis.VisibleRange.Min - 5d);

                //Get coords of rendering rectangle
                System.Windows.Point topLeft = new System.Windows.Point(leftCoord, topCoord);
                System.Windows.Point bottomRight = new System.Windows.Point(rightCoord, bottomCoord);

                //Get colors of the border and the fill
                Color? overrideStrokeColorwp = strokePalette?.OverrideStrokeColor(this, i, null); ;
                // Pen and brush are created and disposed per point because each point may have its
                // own colours; a fill override that is not a SolidColorBrush falls back to green.
                using (var strokePen = renderContext.CreatePen(overrideStrokeColorwp.HasValue ? overrideStrokeColorwp.GetValueOrDefault() : Colors.Green))
                using (var fillBrush = renderContext.CreateBrush(((fillPalette?.OverrideFillBrush(this, i, null) as SolidColorBrush)?.Color) ?? Colors.Green, 1.0))
                {
                    renderContext.DrawQuad(strokePen, topLeft, bottomRight);
                    renderContext.FillRectangle(fillBrush, topLeft, bottomRight);
                }
            }
        }

        public override HitTestInfo HitTest(Point rawPoint, double hitTestRadius, bool interpolate = false)
        {
            // Calculators come from the most recent render pass, so results match what was last
            // drawn.
            var xCalc = CurrentRenderPassData.XCoordinateCalculator;
            var yCalc = CurrentRenderPassData.YCoordinateCalculator;

            double xDataValue = xCalc.GetDataValue(rawPoint.X);
            double yDataValue = yCalc.GetDataValue(rawPoint.Y);

            if (!(DataSeries is XyzDataSeries<double, double, double> dataSeries))
            {
                return HitTestInfo.Empty;
            }

            int index = -1;
            double minDist = double.MaxValue;

            // Finds the smallest X distance; equal distances do not replace the current best, so a
            // tie keeps the earlier index.
            for (int i = 0; i < DataSeries.Count; i++)
            {
                double xVal = dataSeries.XValues[i];
                double dist = Math.Abs(xDataValue - xVal);

                if (!(dist >= minDist))
                {
                    minDist = dist;
                    index = i;
                }
            }

            // Reached only when the series is empty.
            if (index < 0)
            {
                return HitTestInfo.Empty;
            }

            double xValue = dataSeries.XValues[index];
            double yValue = dataSeries.YValues[index];
            double zValue = dataSeries.ZValues[index];

            // The column's span is widened by 7 pixels per side. The cursor must also be at or
            // below the top in data units: a column with Y 40 is hit at Y 30 but not at 50.
            return new HitTestInfo
            {
                XValue = xValue,
                YValue = yValue,
                HitTestPoint = new Point(xCalc.GetCoordinate(xValue), yCalc.GetCoordinate(yValue)),
                IsHit = rawPoint.X >= xCalc.GetCoordinate(xValue - zValue / 2) - 7 && rawPoint.X <= xCalc.GetCoordinate(xValue + zValue / 2) + 7 && yDataValue <= yValue,
                IsVerticalHit = true,
            };
        }
    }
}
