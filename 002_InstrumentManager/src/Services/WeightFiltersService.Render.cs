/*
 * Renders the FC/WPS filter pairs into a StackPanel of their own. The instrument parameters are
 * looked up once and cached, and the filter rows are read from the database once, or again when
 * refresh is true. The radio buttons are rebuilt on every call. The cached fields, ActiveScale and
 * filterRadioButtonList are state shared with the rest of the class.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows.Controls;
using InstrumentManager.Context;

namespace InstrumentManager.Services
{
    public partial class WeightFiltersService
    {
        /// <summary>
        /// Shows one radio button per FC/WPS pair the instrument's definition matches; the checked
        /// one is the current pair.
        /// </summary>
        public void RenderParameters(Panel panel, bool refresh = false)
        {
            // The pairs sit in a panel of their own, so a render leaves the tab's own rows in place.
            if (panel != customPanel)
                panel.Children.Add(customPanel = new StackPanel());
            if (filterScaleParameter == null)
            {
                // The parameters are cached, so this lookup and the subscription below happen
                // once. If any of the three is still missing, nothing is rendered and the next
                // call tries again.
                GetParameters();
                if (filterScaleParameter == null || fcParameter == null || wpsParameter == null)
                    return;
                ActiveScale = filterScaleParameter.CurrentIntValue;
                filterScaleParameter.PropertyChanged += FilterScaleParameter_PropertyChanged;
            }

            if (wpsFilters == null || refresh)
            {
                using (var context = new IContext())
                {
                    // The Include loads each pair's FC with it, so match.Fc is filled after the
                    // context is disposed.
                    wpsFilters = context.WpsFilters.Include(p => p.WpsFcMatches.Select(m => m.Fc)).Where(p => p.InstrumentId == Instrument.Id).ToList();
                    fcFilters = context.Fcfilters.Where(p => p.InstrumentId == Instrument.Id).ToList();
                }
            }

            customPanel.Children.Clear();
            filterRadioButtonList = new List<FilterRadioButton>();
            // Each match of each WPS filter gets one button, so a WPS linked to two FCs shows two
            // buttons.
            foreach (var match in wpsFilters.SelectMany(p => p.WpsFcMatches))
            {
                var button = new FilterRadioButton(match.Fc, match.Wps, ActiveScale) { Content = match.Fc.LabelValue + " | " + match.Wps.LabelValue };
                // The button is checked from the FC and WPS values the instrument holds now.
                button.UpdateCheckedStatus(fcParameter.CurrentIntValue, wpsParameter.CurrentIntValue);
                button.Checked += ToggleButton_Checked;
                filterRadioButtonList.Add(button);
                customPanel.Children.Add(button);
            }
        }
    }
}
