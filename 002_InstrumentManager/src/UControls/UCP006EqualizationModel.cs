/*
 * Declares equalization states and modes; Welcome and CORNER are the zero-valued defaults.
 */
using InstrumentManager.Helpers;

namespace InstrumentManager.UControls
{
    public enum EqualizationState { Welcome, SetZero, SetChannel, Goodbye, Error, NotFound}

    public enum EqualizationMode {CORNER,AXIS}

}
