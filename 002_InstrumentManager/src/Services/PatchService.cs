/*
 * Finds every concrete class in this assembly that implements IPatch and creates each through its
 * parameterless constructor. When a PatchService is constructed, it runs those whose
 * CheckPreConditions returns true, in GetTypes order, and logs each one's Descrizione with its
 * result.
 */
using System;
using System.Linq;
using System.Reflection;
using InstrumentManager.Interfaces;
using Serilog;

namespace InstrumentManager.Services
{
    /// <summary>
    /// Runs, at start-up, every patch of the program whose preconditions hold.
    /// </summary>
    internal class PatchService
    {
        public PatchService()
        {
            var patches = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => typeof(IPatch).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .Select(t => (IPatch)Activator.CreateInstance(t));

            foreach (var patch in patches.Where(p => p.CheckPreConditions()))
            {
                // Run is called while the log arguments are built, so the patch runs whatever the
                // log level is.
                Log.ForContext<PatchService>().Information("Patch {Patch}: {Result}", patch.Descrizione(), patch.Run());
            }
        }
    }
}
