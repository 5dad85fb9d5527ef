/*
 * Contract for reading data-reader rows into plot point arrays with range labels.
 */
using System.Data;

namespace ms.aq.cview.draw
{
    public interface PlotRowInterpreter
    {
        void SetReader(IDataReader reader_);
        PlotPoint[] InitRowPoints();
        void LoadRowPoints(PlotPoint[] points, int rangeCnt, out string rangeLabel);
    }
}
