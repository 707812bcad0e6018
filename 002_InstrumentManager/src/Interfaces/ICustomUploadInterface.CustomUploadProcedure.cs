/*
 * Adds an asynchronous bool-returning upload over a ushort buffer and ring count, with an
 * Action<string> for output.
 */
using System;
using System.Threading.Tasks;

namespace InstrumentManager.Interfaces
{
    public interface ICustomUploadInterface

    {
        Task<bool> CustomUploadProcedure(ushort[] buffer, int ringsCount, Action<string> outputBoxAction);

    }
}
