/*
 * Adds to the tab-parameter contract a get-only map from integer keys to string sets, and a method
 * that returns a Parameter for a product flag and user settings.
 */
using InstrumentManager.Models;
using System.Collections.Generic;

namespace InstrumentManager.Interfaces
{
    public interface ICustomTabParameters
    {
        Dictionary<int, HashSet<string>> VisibilityMap { get;}

        Parameter SetParameterVisibility(bool isCCCProduct, List<UserFunctionalitySetting> uSettings, Parameter parameter);
    }
}
