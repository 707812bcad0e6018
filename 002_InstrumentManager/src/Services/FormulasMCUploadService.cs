/*
 * Formula upload variant that handles exactly one formula.
 */
namespace InstrumentManager.Services
{
	using Interfaces;

	internal class FormulasMCUploadService : FormulasUploadService
	{
		public FormulasMCUploadService() : base() { }

		protected override int numberOfFormulas => 1;

	}
}
