using InstrumentManager.Interfaces;

namespace InstrumentManager.Services
{
    internal partial class FormulasUploadService : ICustomUploadInterface, ICustomTabParameters
    {
    }
}
