using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;

namespace ACR.JR2K
{
    /// <summary>
    /// this is to make a line chart with gaps in it
    /// </summary>
    public class LineSeriesX : LineSeries
    {
        /// <summary>
        /// Creates the DataPoint for the LineDataSeriesX.
        /// </summary>
        /// <returns>DataPoint for the LineDataSeriesX.</returns>
        protected override DataPoint CreateDataPoint()
        {
            // Every point is created as an EmptyDataPoint, a LineDataPoint like those LineSeries
            // itself creates, so the series' point styles still apply.
            return new EmptyDataPoint();
        }
    }

    /// <summary>
    /// Visual representation of an empty data point on the LineDataSeriesX.
    /// </summary>
    public class EmptyDataPoint : LineDataPoint
    { }

}
