/*
 * Defines a patch contract with a precondition check, a Run that returns an int, and a
 * description.
 */
namespace InstrumentManager.Interfaces
{
    internal interface IPatch
    {
        int Run();
        bool CheckPreConditions();
        string Descrizione();
    }
}
