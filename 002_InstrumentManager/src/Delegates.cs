/// <summary>
/// Declares a six-argument generic delegate whose last argument is passed by reference, and a
/// parameterless Invoker delegate.
/// </summary>
internal delegate void RefAction<T1, T2, T3, T4, T5, T6>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, ref T6 arg6);

namespace InstrumentManager
{
    internal delegate void Invoker();
}
