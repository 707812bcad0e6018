/*
 * Builds the in-memory list of instruments from the database. Each row is mapped into an
 * Instrument with its parsed firmware range, programs, approvals, hardware codes, options,
 * register addresses and command codes. Each option is then filled from separate association
 * queries. Any parse failure or exception shows a message and returns null instead of a partial
 * list.
 */
using InstrumentManager.Context;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;

namespace InstrumentManager.Methods
{
	public class DBMethods
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Instrument> LoadInstrumentsList()
		{
			System.Version loopFW;
			System.Version minFW;
			Instrument instrument;
			List<Instrument> instrList = new List<Instrument>();

			try
			{
				// The context stays open for the whole loop because the navigation properties read
				// below, such as InstrumentPrograms and InstrumentTabs, are evaluated against it.
				using (var context = new IContext())
				{
					// Rows are read without change tracking, since nothing is written back.
					foreach (var instr in context.Instruments.AsNoTracking())
					{
						// A single unparsable FWFrom or FWTo aborts the whole load and discards
						// every instrument already built.
						if (!Version.TryParse(instr.FWFrom, out loopFW) || !Version.TryParse(instr.FWTo, out minFW))
						{
							IMUtilities.ShowMessage(string.Format(Warnings.E028, Messages.Version));
							return null;
						}

						// Approvals keeps only the known approval states whose Code appears among
						// the instrument's legals. A null Fieldbus stays null in the HardwareCode.
						instrument = new Instrument
						{
							Id = instr.Id,
							Name = instr.Name,
							FirmwareFrom = loopFW,
							FirmwareTo = minFW,
							Programs = instr.InstrumentPrograms.Select(p => p.Programs.Code).ToList(),
							Approvals = Models.Constants.Collections.ExistingApprovalStates.Where(p => instr.InstrumentLegals.Select(x => x.Legals.Legal).Contains(p.Code)).ToList(),
							UC = instr.uC,
							IsLegacy = instr.IsLegacy == 1,
							IsHidden = instr.IsHidden,
							HwCodes = instr.InstrumentHWCode.Select(p => new HardwareCode((int)p.HWCodes.Code, p.HWCodes.DisplayName, (p.HWCodes.Fieldbus == null) ? null : (int?)p.HWCodes.Fieldbus)).ToList(),
							Opzs = instr.InstrumentOptions.Select(p => new Option
							{
								Id = p.Options.Id,
								Name = p.Options.Name,
								Notes = p.Options.Notes,
								LinkedId = p.Options.LinkedParameterId,
								LinkedName = p.Options.Parameters.Name,
								LinkedComment = p.Options.Parameters.Comment,
								ActiveValue = p.Options.ActiveValue,
								Influences = new List<OptInfluence>()
							}).ToList(),
							Regs = new Registers
							{
								FlagMetrico = (ushort)instr.REG_FlagMetrico,
								InOut = (ushort)instr.REG_InOut,
								Mvv = (ushort)instr.REG_Mvv,
								CalibIndex = (ushort)instr.REG_CalibPointIndex,
								CalibWeight = (ushort)instr.REG_CalibWeight,
								PwdSeed = (ushort)instr.REG_PwdSeed,
								PwdUser = (ushort)instr.REG_PwdUser,
								Echo = (ushort)instr.REG_Echo,
								Weighte10 = (ushort)instr.REG_weighte10
							},
							Comms = new Commands
							{
								COM_AddPointCalib = (ushort)instr.COM_AddPointCalib,
								COM_DelPointCalib = (ushort)instr.COM_DelPointCalib,
								COM_ResetCalib = (ushort)instr.COM_ResetCalib
							}
						};

						// Optzs HwCodes associations
						foreach (var opt in instrument.Opzs)
						{
							// Each option runs its own query here and in the three loops below, so
							// the query count grows with the number of options per instrument.
							opt.HWCodes = context.OptionHWCodes
								.Where(o => o.OptionId == opt.Id)
								.Select(o => o.HWCode)
								.ToList();
						}

						// Optzs Programs associations
						foreach (var opt in instrument.Opzs)
						{
							opt.Programs = context.OptionPrograms
								.Where(o => o.OptionId == opt.Id)
								.Select(o => o.ProgramId)
								.ToList();
						}

						// Optzs Legals associations
						foreach (var opt in instrument.Opzs)
						{
							opt.Approvals = context.OptionLegals
								.Where(o => o.OptionId == opt.Id)
								.Select(o => o.LegalId)
								.ToList();
						}

						// Optzs Influences associations
						foreach (var opt in instrument.Opzs)
						{
							foreach (var influence in context.OptionInfluence.Where(o => o.OptionId == opt.Id))
							{
								// Influences was created empty in the initializer above, so Add
								// here is valid even when no influence rows exist.
								opt.Influences.Add(new OptInfluence
								{
									Id = influence.InfOptionId,
									AppliedValue = influence.AppliedValue
								});
							}
						}

						// Sums parameter counts over all the instrument's tabs; for example, tabs
						// holding 3 and 5 parameters give 8.
						instrument.ParametersCount = (int)instr.InstrumentTabs.Select(p => p.Tabs).Sum(tab => tab.TabParameters.Count);

						//Default fill
						if (instrument.Programs.Count == 0) { instrument.Programs = context.Programs.Select(x => x.Code).ToList(); }
						// An empty list means no restriction, so it is filled with every program
						// or approval state. Approvals then refers to the shared collection itself
						// rather than a copy.
						if (instrument.Approvals.Count == 0) { instrument.Approvals = Models.Constants.Collections.ExistingApprovalStates; }

						instrList.Add(instrument);
					}
				}
			}
			catch (Exception Ex)
			{
				// Callers must handle a null result, which also comes from the firmware check.
				IMUtilities.ShowMessageException(Ex);
				return null;
			}

			return instrList;
		}
	}
}
