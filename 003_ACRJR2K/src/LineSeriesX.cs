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
            // Every point is created as an EmptyDataPoint, a bare DataPoint subclass, in place of
            // the point type LineSeries itself creates.
            return new EmptyDataPoint();
        }
    }

    /// <summary>
    /// Visual representation of an empty data point on the LineDataSeriesX.
    /// </summary>
    public class EmptyDataPoint : DataPoint
    { }

}
