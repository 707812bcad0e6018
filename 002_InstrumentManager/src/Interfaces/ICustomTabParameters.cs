/*
 * Defines what a custom parameter tab implements: loading, reading and saving values, checking for
 * changes and errors, resetting, comparing two configurations, rendering into WPF panels and
 * building a printable table.
 */
using InstrumentManager.Models;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace InstrumentManager.Interfaces
{
    public interface ICustomTabParameters
    {
        /// <summary>
        /// Both configurations are typed as object, so their shape is left to each implementation;
        /// GetParametersValueForCompare also returns object for this use.
        /// </summary>
        ObservableCollection<ComparedParameter> Compare(object Conf1Values, object Conf2Values);

        bool AnyValueChanged();

        bool AnyParameterError();

        void SaveParameters();

        void SetParameterUom(string uom);

        void SetParametersValue(IServiceData data = null);

        object GetParameters();

        IServiceData GetParametersValue();

        object GetParametersValueForCompare();

        void ResetParametersValueToDefault();

        void RenderParameters(Panel panel, bool refresh = false);

        void PopulateServicePanel(StackPanel servicePanel);

        void ResetParameters();

        System.Windows.Documents.Table PrintParameters(double fontSize);

    }
}
