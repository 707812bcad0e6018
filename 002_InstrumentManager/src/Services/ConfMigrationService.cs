/*
 * Migrates configuration values from an older instrument configuration into a newer one by running
 * an ordered set of migration rules, mainly through one lazily created shared instance.
 * UpgradeConfiguration copies both dictionaries and picks the rules whose generic interface
 * matches the key and value types. Each rule whose preconditions hold is logged and then rewrites
 * the shared working copies. UpgradeCustomConfiguration unwraps setpoint or formula data, sends
 * the inner dictionaries through UpgradeConfiguration and wraps the result again.
 */
namespace InstrumentManager.Services
{
	using Data;
	using Interfaces;
	using InstrumentManager.Models;
	using InstrumentManager.MigrationRules;
	using Serilog;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.CompilerServices;

	internal class ConfMigrationService
	{
		public static ConfMigrationService Instance
		{
			get
			{
				return lazy.Value;
			}
		}

		/// <summary>
		/// Stored as object so rules for different key/value types fit in one list;
		/// UpgradeConfiguration filters them by type.
		/// </summary>
		private readonly List<object> rules = new List<object>();

		public ConfMigrationService()
		{
			this.LoadStandardRules();
		}

		/// <summary>
		/// Insertion order is execution order, so later rules see the edits earlier ones made to
		/// the working copies.
		/// </summary>
		private void LoadStandardRules()
		{
			this.rules.Add(new StandardTagsCopyknownValuesRule());
			this.rules.Add(new InclinometerRule());
			this.rules.Add(new Cyberia_DPM_KELI());
			this.rules.Add(new SetPointTagsCopyValuesRule());
			this.rules.Add(new FormulaTagsCopyValuesRule());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Dictionary<TKey, TValue> UpgradeConfiguration<TKey, TValue>(Instrument instrument, IDictionary<TKey, TValue> oldValues, IDictionary<TKey, TValue> newValues, bool isUpdating = false)
		{
			if (oldValues == null)
				return null;

			// Null here, as for a null oldValues, means no migration was done.
			if (newValues == null || oldValues.GetType() != newValues.GetType())
			{
				Log
				.ForContext<ConfMigrationService>()
				.Warning(Module.ri<string>(-1468748228));
				return null;
			}

			Dictionary<TKey, TValue> newVals = new Dictionary<TKey, TValue>(newValues);
			Dictionary<TKey, TValue> oldVals = new Dictionary<TKey, TValue>(oldValues);

			foreach (IConfMigrationRule<TKey, TValue> rule in (from r in this.rules where r is IConfMigrationRule<TKey, TValue> select r).ToList())
			{
				// Preconditions are checked against fresh copies of the original inputs, not the
				// evolving working copies.
				if (!rule.CheckPreConditions(instrument, new Dictionary<TKey, TValue>(oldValues), new Dictionary<TKey, TValue>(newValues), isUpdating))
				{
					continue;
				}
				Log.ForContext<ConfMigrationService>().Information(Module.rg<string>(1030341806) + rule.Description() + Module.rh<string>(16994940));
				// The ref working copies carry one rule's edits on to the next, and newVals is the
				// result.
				rule.Execute(new Dictionary<TKey, TValue>(oldValues), ref newVals, ref oldVals);
			}
			return newVals;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IServiceData UpgradeCustomConfiguration(Instrument instrument, IServiceData oldValues, IServiceData newValues)
		{
			if (oldValues == null)
				return null;

			if (newValues == null || oldValues.GetType() != newValues.GetType())
			{
				Log
				.ForContext<ConfMigrationService>()
				.Warning(Module.rj<string>(1970533776));
				return null;
			}

			var oldVals = oldValues;
			var newVals = newValues;

			if (oldVals is SetpointsData _osp && newVals is SetpointsData _nsp)
			{
				var oldSP = _osp.SetPoints;
				var newSP = _nsp.SetPoints;

				dynamic keepVal = UpgradeConfiguration(instrument, oldSP, newSP);
				if (keepVal != null)
					return new SetpointsData(keepVal);
			}

			if (oldVals is FormulasData _off && newVals is FormulasData _nff)
			{
				var oldF = _off.Formulas;
				var newF = _nff.Formulas;

				dynamic keepVal = UpgradeConfiguration(instrument, oldF, newF);
				// Only the formula list is migrated; the other settings are taken unchanged from
				// the old data.
				if (keepVal != null)
					return new FormulasData(keepVal, _off.Tolleranza, _off.Volo, _off.Lento, _off.OPZWQMC_qtaTotaleCarico, _off.OPZWSCARP_scaricoParzialeFC);
			}

			// Reached for any other data type, or when migration returned null.
			return null;
		}

		private static readonly Lazy<ConfMigrationService> lazy = new Lazy<ConfMigrationService>(() =>
		{
			return new ConfMigrationService();
		});
	}
}
