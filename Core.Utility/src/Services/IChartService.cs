/*
 * Service that updates the strip lines of a given chart.
 */
using Syncfusion.SfChart.XForms;

namespace Core.Utility.Services
{
    public interface IChartService
    {
        void UpdateStripLines(SfChart chart);
    }
}
