using System.Windows.Controls;

namespace InstrumentManager.UControls
{
    /// <summary>
    /// Tooltip of the weight charts (CartesianChart.DataTooltip).
    /// </summary>
    public class WeightChartTooltip : UserControl
    {
    }
}
