using InstrumentManager.Helpers;
using InstrumentManager.Properties;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace InstrumentManager.Models
{
	/// <summary>
	/// Class containing all constant values used in the application.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// Maximum number of milliseconds a serial operation can last.
		/// </summary>
		public const int SerialTimeoutMilliseconds = 100;

		/// <summary>
		/// Length in number of registers of the header of the program.
		/// </summary>
		public const int HeaderLength = 80;

		/// <summary>
		/// Size in Bytes of a sectioin of FLASH/EEPROM that can be read/written in a single command.
		/// </summary>
		public const ushort PageSize = 256;

		/// <summary>
		/// Max number of subsequent attempts to do a reading if it failed the first time.
		/// </summary>
		public const ushort MaxModbusAttempts = 3;

		/// <summary>
		/// Max number of additional flags that can be reported during import of a program.
		/// </summary>
		public const int MaxFlagMetrico = 111;

		/// <summary>
		/// Max number of milliseconds an instrument needs to reboot after an operation.
		/// </summary>
		public const long RebootMaxMilliseconds = 30000;

		/// <summary>
		/// An extension used by Jalvotor to store its instrument configurations.
		/// </summary>
		public const string ConfigurationFileExtension = ".lac";

		/// <summary>
		/// An extension used by Jalvotor to store its custom instrument configurations.
		/// </summary>
		public const string CustomTabConfigurationFileExtension = "_cdata.lac";

		/// <summary>
		/// File dialog filter for Jalvotor instrument configurations.
		/// </summary>
		public const string ConfigurationFileFilter = "Lac files (*.lac)|*.lac";

		/// <summary>
		/// The rules library in BaseAppData, and the downloaded copy that replaces it at the next start.
		/// </summary>
		public const string DLL_FILE = "DradeRen.dll";

		public const string DLL_TEST_FILE = DLL_FILE + Update.NewFileSuffix;

		/// <summary>
		/// A database file left in BaseAppData by an earlier download; the splash screen deletes it.
		/// </summary>
		public const string DbFileName = "VAAdb.fdb";

		public const string PELRENIA_CUSTOM_CLIENT = "Pelrenia";

		/// <summary>
		/// Column of the found-instruments grid hidden while scanning.
		/// </summary>
		public const string DeviceIndex = "DeviceIndex";

		/// <summary>
		/// Parameter names the dashboard reads.
		/// </summary>
		public const string RMV_FullScale_Parameter = "RMV_FullScale";
		public const string Setpoint_FS_Weight_CParameter = "Setpoint_FS_Weight";
		public const string Setpoint_S_Enable_CParameterId = "Setpoint_S_Enable_";
		public const string Setpoint_S_Type_CParameterId = "Setpoint_S_Type_";

		/// <summary>
		/// Name suffixes of the controls built for a parameter.
		/// </summary>
		public static class XamlNames
		{
			public const string LockIconString = "Lock";
			public const string ComboBoxNameSuffix = "ComboBox";
		}

		/// <summary>
		/// Hidden tabs.
		/// </summary>
		public const string HiddenTabName = "tab_Hidden";

		/// <summary>
		/// Tab name for the real-calibration page. It follows the same "tab_" prefix convention as
		/// HiddenTabName.
		/// </summary>
		public const string RealCalibTabName = "tab_PCA";

		/// <summary>
		/// Plot element name inside the tab named by RealCalibTabName. Keep the two names in step
		/// if either is renamed.
		/// </summary>
		public const string RealCalibPlotName = "PCA_Plot";

		/// <summary>
		/// Value reported by the instrument in <see cref="Constants.Registers.ChannelStatus"/> and <see cref="Constants.Registers.ChannelStatus16"/> when a channel reports an error status.
		/// </summary>
		public const int ChannelErrorStateNumber = 9998;

		/// <summary>
		/// Dictionary of the product models with their corresponding <see cref="Constants.ParameterTypes.IpCd"/> values.
		/// </summary>
		public static Dictionary<int, int> InstrumentIP
		{
			// Builds a new dictionary on every read, so callers may change their copy without
			// affecting others. Each access allocates.
			get
			{
				// Keys are product models and values are IpCd values. For example, model 627 gives
				// 139 and model 121 gives 89.
				return new Dictionary<int, int>
				{
					{ 121, 89 },
					{ 627, 139 },
					{ 607, 139 },
					{ 661, 139 }
				};
			}
		}

		/// <summary>
		/// List of virtual hardware codes that should not be considered in certain checks.
		/// </summary>
		public static List<(int,int,int)> VirtualHwCodes = new List<(int,int,int)>
		{
			(227,31,230),
			(227,30,225),
			(225,31,230),
			(225,34,234),
			(225,33,233),
			(235,51,241),
			(236,52,242),
			(236,55,247),
			(235,50,246),
			(236,0,244),
			(235,0,243),
			(236,48,238),
			(235,47,237),
			(672,-1,602),
			(673,-1,603),
			(674,-1,604),
			(675,-1,605),
			(676,-1,606),
			(677,-1,607),
			(678,-1,608),
			(679,-1,609),
			(680,-1,610),
			(681,-1,611),
			(682,-1,612),
			(683,-1,613),
			(684,-1,614)
		};

		/// <summary>
		/// Dictionary of virtual hardware codes represented by an alphanumeric and their conversion to number.
		/// </summary>
		public static List<(int,int,string)> VirtualPrefixes = new List<(int,int,string)>
		{
			(105, 129, Module.rj<string>(-196970833))
		};

		/// <summary>
		/// Dictionary of <see cref="HwType"/> with the corresponding register address of the Software Code.
		/// </summary>
		public static Dictionary<HwType, ushort> SwCodeRegisters = new Dictionary<HwType, ushort>
		{
			{ HwType.Tlb, 40 },
			{ HwType.LCB, 114 },
			{ HwType.Multichannel, 114 },
			{ HwType.Wxxx, 114 }
		};

		/// <summary>
		/// Dictionary of <see cref="HwType"/> with the corresponding register address of the Jumper Configuration.
		/// </summary>
		public static Dictionary<HwType, ushort> LegalJumperRegisters = new Dictionary<HwType, ushort>
		{
			{ HwType.Tlb, 112 },
			{ HwType.Multichannel, 75 },
			{ HwType.Wxxx, 75 }
		};

		/// <summary>
		/// Additional extension to be saved with a .lac file when a program is for an Atex model.
		/// </summary>
		public static string AtexPrefixExtension = Module.ri<string>(1908823385);

		/// <summary>
		/// Class containing all data files paths.
		/// </summary>
		public static class Paths
		{
			/// <summary>
			/// Runs UpdatePaths once with no sub-customer before the first use of any path field.
			/// Without it, every path would stay null.
			/// </summary>
			static Paths()
			{
				// This first call also sets SubCustomersFolder, which later sub-customer calls
				// depend on.
				UpdatePaths();
			}

			/// <summary>
			/// Updates all file paths toward CustomerData files.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public static void UpdatePaths(string subCustomer = null)
			{
				// A sub-customer folder sits under SubCustomersFolder, which only the null branch
				// assigns. Repeated sub-customer calls therefore stay siblings rather than nesting
				// inside each other.
				if (subCustomer != null)
				{
					BaseAppData = Path.Combine(SubCustomersFolder, subCustomer);
				}
				else
				{
					// CommonApplicationData is machine-wide, so these folders are shared by every
					// Windows account on the machine.
					var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					BaseAppData = Path.Combine(commonAppData, Module.rg<string>(-1773398145));
					// SubCustomersFolder always stays under the base folder, whichever
					// sub-customer is active later.
					SubCustomersFolder = Path.Combine(BaseAppData, Module.ri<string>(592884903));
				}

				// Every path below is rebuilt from the current BaseAppData. A field left out of
				// this method would keep pointing at the previous customer's folder after a
				// switch.
				RestoreDataFiles = Path.Combine(BaseAppData, Module.rk<string>(-1956965586));
				ConfigFiles = Path.Combine(BaseAppData, Module.rh<string>(-448411589));
				ProfileImages = Path.Combine(BaseAppData, Module.rk<string>(-1941805365));
				
				Charsets = Path.Combine(BaseAppData, Module.rg<string>(1803114289));
				
				// Charsets is the only folder created here; the others are only computed.
				// CreateDirectory also creates any missing parents, including BaseAppData.
				if (!Directory.Exists(Charsets))
				{
					Directory.CreateDirectory(Charsets);
				}
				
				Fws = Path.Combine(BaseAppData, Module.rk<string>(-1736728801));
				// Order matters: FwsOld, the two database files and FatalLog are built from Fws,
				// Dbs and LogFolder, which must be assigned first.
				FwsOld = Path.Combine(Fws, Module.rj<string>(-353483909));
				Dbs = Path.Combine(BaseAppData, Module.rg<string>(-220409619));
				// Both database files live under Dbs, so they move together when the customer
				// changes.
				ProfilesDb = Path.Combine(Dbs, Module.rh<string>(1191867204));
				InstrumentsDb = Path.Combine(Dbs, Module.rh<string>(-1569194802));
				TempBackup = Path.Combine(BaseAppData, Module.rh<string>(493261547));
				Themes = Path.Combine(BaseAppData, Module.rj<string>(902947917));
				Docs = Path.Combine(BaseAppData, Module.rh<string>(890109749));
				Custom = Path.Combine(BaseAppData, Module.rh<string>(-254799752));
				LogFolder = Path.Combine(BaseAppData, Module.ri<string>(-1321554360));
				// FatalLog depends on LogFolder, assigned on the line above.
				FatalLog = Path.Combine(LogFolder, Module.ri<string>(-1669634226));
			}

			/// <summary>
			/// These are public mutable fields that every UpdatePaths call reassigns. Read them
			/// when needed instead of caching them across a customer switch.
			/// </summary>
			public static string BaseAppData;

			public static string ConfigFiles;

			public static string ProfileImages;

			public static string Fws;

			public static string Charsets;

			public static string FwsOld;

			public static string Dbs;

			public static string ProfilesDb;

			public static string InstrumentsDb;

			public static string TempBackup;

			public static string Themes;

			public static string Docs;

			public static string Custom;

			public static string LogFolder;

			public static string FatalLog;

			public static string RestoreDataFiles;

			/// <summary>
			/// The application component in BaseAppData whose version the update check compares.
			/// </summary>
			public const string AppFileName = DLL_FILE;

			/// <summary>
			/// A stored configuration's extension, and the extension of the custom data saved beside it.
			/// </summary>
			public const string McConfs = ConfigurationFileExtension;
			public const string McConfDatasExt = CustomTabConfigurationFileExtension;

			/// <summary>
			/// Assigned only when UpdatePaths is called without a sub-customer.
			/// </summary>
			public static string SubCustomersFolder;
		}

		/// <summary>
		/// Four-character tag names used in the program header, plus a few other fixed strings used
		/// around it.
		/// </summary>
		public static class Tags
		{
			/// <summary>
			/// Bytes reperesenting the string "OVER".
			/// </summary>
			public static readonly byte[] OverBytes;
			
			/// <summary>
			/// Bytes representing the string "MENU".
			/// </summary>
			public static readonly byte[] MenuBytes;

			/// <summary>
			/// The first four bytes of MenuBytes read as a tag name.
			/// </summary>
			public static readonly string MenuBytesString;
			
			/// <summary>
			/// Identifier of the "Alibi" option.
			/// </summary>
			public const string OptionAlibi = "alib";
			
			/// <summary>
			/// Tag in the program header indicating the theoretical full scale of the instrument.
			/// </summary>
			public const string TheoreticalFullScale = "fsTe";
			
			/// <summary>
			/// Tag in the program header indicating the real full scale of the instrument.
			/// </summary>
			public const string RealFullScale = "fsMe";
			
			/// <summary>
			/// Tag in the program header indicating the residual full scale of the instrument.
			/// </summary>
			public const string ResidualFullScale = "fsRs";
			
			/// <summary>
			/// Tag in the program header indicating the maximum weight expressed in graduated weights of the instrument.
			/// </summary>
			public const string MaxWeight = "maxP";
			
			/// <summary>
			/// Tag in the program header indicating the max1 of the instrument.
			/// </summary>
			public const string Max1 = "max1";
			
			/// <summary>
			/// Tag in the program header indicating the max2 of the instrument.
			/// </summary>
			public const string Max2 = "max2";
			
			/// <summary>
			/// Tag in the program header indicating the max3 of the instrument.
			/// </summary>
			public const string Max3 = "max3";
			
			/// <summary>
			/// Tag in the program header indicating the zero mvv of the instrument.
			/// </summary>
			public const string ZeroMvv = "mvAz";

			/// <summary>
			/// Tag in the program header indicating the curv of the instrument.
			/// </summary>
			public const string Curv = "curv";
			
			/// <summary>
			/// Tag in the program header indicating the zero weight of the instrument in discretized tenths.
			/// </summary>
			public const string ZeroWeightD100 = "tSd1";
			
			/// <summary>
			/// Tag in the program header indicating the zero weight of the instrument.
			/// </summary>
			public const string ZeroWeight = "tSot";
			
			/// <summary>
			/// Tag in the program header indicating the zero manual weight of the instrument.
			/// </summary>
			public const string ZeroManualWeight = "tSIm";
			
			/// <summary>
			/// Tag in the program header indicating the sensitivity of the instrument.
			/// </summary>
			public const string Sensitivity = "sens";
			
			/// <summary>
			/// Tag in the program header indicating the divisions.
			/// </summary>
			public const string Divisions = "divs";
			
			/// <summary>
			/// Tag in the program header indicating what flag metric has been selected.
			/// </summary>
			public const string FlagMetrico = "fMet";
			
			/// <summary>
			/// Tag in the program header indicating what instrument it was saved for.
			/// </summary>
			public const string HwCode = "tpSt";
			
			/// <summary>
			/// Tag in the program header indicating the firmware version of the instrument.
			/// </summary>
			public const string Version = "vrsn";
			
			/// <summary>
			/// Legacy tag in the program header indicating the firmware version of the instrument.
			/// </summary>
			public const string Program = "prog";
			
			/// <summary>
			/// Tag in the program header indicating if the instrument is an Alibi 
			/// </summary>
			public const string Alibi = "alib";
			
			/// <summary>
			/// Tag in the program header indicating what fieldbus is installed in the instrument.
			/// </summary>
			public const string Fieldbus = "fiel";
			
			/// <summary>
			/// Tag in the program header indicating the unit of measurement of the instrument.
			/// </summary>
			public const string UnitOfMeasurement = "uDiM";
			
			/// <summary>
			/// Tag in the program header indicating the status of the automatic channel selection.
			/// </summary>
			public const string AutoChannelSelection = "scha";
			
			/// <summary>
			/// Tag in the program header indicating the first calibration point.
			/// </summary>
			public const string FirstCalibrationPoint = "pc0m";

			/// <summary>
			/// Constant string defining Over inscription in division array.
			/// </summary>
			public const string Over = "OVER";

			/// <summary>
			/// Text put into the header in place of an IP part set to 0 (see
			/// ParameterTypes.IpPlaceholder).
			/// </summary>
			public const string IpPlaceHolderParameter = "ab_ph";
			
			/// <summary>
			/// Header tags below keep the four-character form used by the documented tags above.
			/// </summary>
			public const string MaxFormulaStepBypass = "mnpf";
			
			public const string AbilitaNetto = "abne";
			
			public const string Channels16 = "cl16";
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			static Tags()
			{
				// Assigned in the static constructor, so both arrays exist before any Tags member
				// is first used. The arrays are shared instances, so callers must not write into
				// them.
				OverBytes = new byte[]
				{
					0x00, 0x4F, 0x00, 0x56, 0x00, 0x45, 0x00, 0x52
				};

				MenuBytes = new byte[]
				{
					0x00, 0x4D, 0x00, 0x45, 0x00, 0x4E, 0x00, 0x55
				};

				MenuBytesString = System.Text.Encoding.Default.GetString(MenuBytes, 0, 4);
			}
		}
		
		/// <summary>
		/// Class containing all the constant values used while checking and downloading application and firmware updates.
		/// </summary>
		public static class Update
		{
			/// <summary>
			/// The FTP server static URLs where files are downloaded from.
			/// </summary>
			public const string ServerUrlFtp = "ftp://update.jalvotor.com";
			
			/// <summary>
			/// The HTTP server static URLs where files checks are done, and also where update files are downloaded from if FTP download fails.
			/// </summary>
			public const string ServerUrlHttp = "https://update.jalvotor.com";
			
			/// <summary>
			/// The FTP server custom URLs where files are downloaded from.
			/// </summary>
			public static string ServerUrlFptCustom = Module.rj<string>(-271448633) + ApplicationModel.Instance.CustomClient;
			
			/// <summary>
			/// The HTTP server custom URLs where files checks are done, and also where update files are downloaded from if FTP download fails.
			/// </summary>
			public static string ServerUrlHttpCustom = Module.ri<string>(884933740) + ApplicationModel.Instance.CustomClient;
			
			/// <summary>
			/// Package entry names. The first three are full file names; ENTRY_CHS_PREFIX is only
			/// the start of a name, so match it with a prefix test, not equality.
			/// </summary>
			public const string ENTRY_RULES      = "Rules.dll";
			public const string ENTRY_DB         = "instrumentsdb.db";
			public const string ENTRY_SETUP      = "setup.exe";
			public const string ENTRY_CHS_PREFIX = "CHS-";

			public const string InternalUpdateChannel = "jalvotorInternal";

			/// <summary>
			/// Keys of the versions file, and the files named by them.
			/// </summary>
			public const string ServerFtpDb = "db.fdb";
			public const string ServerFtpRelease = "manager.msi";
			public const string ServerFtpReleaseInstaller = ServerFtpRelease;
			public const string ServerFtpCharset = "charset";
			public const string ServerFtpUsr = "anonymous";
			public const string ServerFtpPwd = "";
			public const string ServerGeneralUpdateInfoFile = "/versions.json";
			public const string ServerChangelogFileCust = "/changelog_";
			public const string ServerChangelogFileExt = ".json";
			public const string ServerChangelogFileEn = "/changelog_en.json";
			public const string NewFileSuffix = ".new";
			public const string SilentInstallArgs = "/S";

			/// <summary>
			/// The client whose updates install without asking.
			/// </summary>
			public const string ClienteObrirexCustom = "Obrirex";
			public const string DownloadInProgressMessage = "Download in progress...";
		}

		/// <summary>
		/// Dictionaries and lists used as sources for UI elements.
		/// </summary>
		public static class Collections
		{
			/// <summary>
			/// Name of the tab that shows the real calibration plot.
			/// </summary>
			public const string PlotString = "tab_Cal";

			/// <summary>
			/// Names of the programs.
			/// </summary>
			public static Dictionary<Programs, string> ExistingPrograms
			{
				// Builds a new dictionary on every read.
				get
				{
					// Messages values are read at each access, so the names follow the UI culture
					// active when the getter runs. Programs 5 to 11 have no entry.
					return new Dictionary<Programs, string>
					{
						{ Programs.BASE, Messages.prog_Base },
						{ Programs.REVER, Messages.prog_Rever },
						{ Programs.RIPETITORE, Messages.prog_Rip },
						{ Programs.TOTALIZZATORE, Messages.prog_Tot },
						{ Programs.PESAPONTE, Messages.prog_PesaPonte },
						{ Programs.PASSWORD, Messages.prog_Pwd },
						{ Programs.CARICO, Messages.prog_Load },
						{ Programs.SCARICO, Messages.prog_Unload },
						{ Programs._3PRODOTTI, Messages.prog_3P },
						{ Programs._6PRODOTTI, Messages.prog_6P },
						{ Programs._14PRODOTTI, Messages.prog_14P }
					};
				}
			}

			/// <summary>
			/// Short and long names of units of measurement.
			/// </summary>
			public static Dictionary<int, (string, string)> UnitOfMeasurementString
			{
				get
				{
					// Each tuple is (short name, long name). Index 11 is the "other" entry; an
					// index above 11 has no key and the indexer throws KeyNotFoundException.
					return new Dictionary<int, (string, string)>
					{
						{ 0, (Combos.uom_kg_S, Combos.uom_kg_L) },
						{ 1, (Combos.uom_g_S, Combos.uom_g_L) },
						{ 2, (Combos.uom_t_S, Combos.uom_t_L) },
						{ 3, (Combos.uom_lb_S, Combos.uom_lb_L) },
						{ 4, (Combos.uom_N_S, Combos.uom_N_L) },
						{ 5, (Combos.uom_L_S, Combos.uom_L_L) },
						{ 6, (Combos.uom_bar_S, Combos.uom_bar_L) },
						{ 7, (Combos.uom_atm_S, Combos.uom_atm_L) },
						{ 8, (Combos.uom_pcs_S, Combos.uom_pcs_L) },
						{ 9, (Combos.uom_Nm_S, Combos.uom_Nm_L) },
						{ 10, (Combos.uom_kgm_S, Combos.uom_kgm_L) },
						{ 11, (Combos.uom_other_S, Combos.uom_other_L) }
					};
				}
			}

			/// <summary>
			/// Number of decimals associated with each index.
			/// </summary>
			public static Dictionary<int, int> NumberOfDecimals
			{
				// Builds a new dictionary on every read.
				get
				{
					// Indices 0–6 give 0 decimals, then every three indices add one: 7–9 give 1,
					// 10–12 give 2, 13–15 give 3, 16–18 give 4. For example, index 14 gives 3.
					// There is no entry above 18.
					return new Dictionary<int, int>
					{
						{ 0, 0 },
						{ 1, 0 },
						{ 2, 0 },
						{ 3, 0 },
						{ 4, 0 },
						{ 5, 0 },
						{ 6, 0 },
						{ 7, 1 },
						{ 8, 1 },
						{ 9, 1 },
						{ 10, 2 },
						{ 11, 2 },
						{ 12, 2 },
						{ 13, 3 },
						{ 14, 3 },
						{ 15, 3 },
						{ 16, 4 },
						{ 17, 4 },
						{ 18, 4 }
					};
				}
			}

			/// <summary>
			/// Colors to display on UI elements referring to the preloaded profile samples.
			/// </summary>
			public static Brush[] ProfileColors = new Brush[]
			{
				Brushes.Bisque,
				Brushes.Chartreuse,
				Brushes.DodgerBlue,
				Brushes.Plum,
				Brushes.PaleVioletRed,
				Brushes.SlateBlue,
				Brushes.Lavender,
				Brushes.OrangeRed,
				Brushes.DarkSalmon,
				Brushes.SpringGreen
			};

			/// <summary>
			/// Supported baudrates.
			/// </summary>
			public static List<int> BaudRates = new List<int> { 2400, 4800, 9600, 19200, 38400, 115200 };

			/// <summary>
			/// List of possible approval states.
			/// </summary>
			public static readonly List<Approval> ExistingApprovalStates = new List<Approval>
			{
				new Approval(0, Module.rk<string>(687640695), 0, Messages.Notleg),
				new Approval(0, Module.rh<string>(-145451068), 32, Messages.Notleg),
				new Approval(1, Module.rk<string>(621946404), 8, Messages.Legal),
				new Approval(2, Module.rg<string>(-2105398171), 10, Messages.Legmi),
				new Approval(3, Module.rh<string>(-868784546), 9, Messages.Legmr),
				new Approval(4, Module.rg<string>(2119826943), 40, Messages.NTEP),
				new Approval(5, Module.rj<string>(-1303319788), 42, Messages.Ntepmi),
				new Approval(6, Module.rg<string>(-1695200458), 41, Messages.Ntepmr),
				new Approval(7, Module.rj<string>(1613199106), 72, Messages.INMETRO) { PasswordLoginPermitted = false },
				new Approval(8, Module.rk<string>(-909654522), 74, Messages.Inmetromi) { PasswordLoginPermitted = false },
				new Approval(9, Module.rg<string>(1006124425), 73, Messages.Inmetromr) { PasswordLoginPermitted = false }
			};

			#region existingOptions internal class

			/// <summary>
			/// Numbered option codes kept as ushort.
			/// </summary>
			public static class ExistingOptions
			{
				public const ushort OPZWFORPERC = 5;
				public const ushort OPZWQMC = 6;
				public const ushort OPZWSCARI = 8;
				public const ushort OPZWSCARP = 9;
				public const ushort OPZW1ETTCPW = 17;
			}

			#endregion existingOptions internal class
			
			/// <summary>
			/// Enum with all possible errors that can occur during operations.
			/// </summary>
			public enum ModbusError
			{
				/// <summary>
				/// Ok is 0, so an unassigned ModbusError (default value) reads as success.
				/// </summary>
				Ok = 0,
				NoError = Ok,
				Success = Ok,
				None = Ok,
				Com = 1,
				CRC = 2,
				PortClosed = 3,
				WrongAddress = 4,
				InternalError = 5,
				WrongFunction = 6,
				WrongRegisters = 7,
				RequestTimeout = 8,
				CommandError = 9,
				Metric = 10,
				CmdTimeout = 11,
				EEPROMError = 12,
				Unknown = 13,
				Unauthorized = 14,
				NoData = 15,
				BadResponse = 16
			}

			/// <summary>
			/// List of all existing programs. It should match the program list seen on the hardware menu.
			/// </summary>
			public enum Programs
			{		
				/// <summary>
				/// Numeric values match the instrument's program numbers, so they must not be
				/// renumbered.
				/// </summary>
				BASE = 0,
				REVER = 1,
				RIPETITORE = 2,
				TOTALIZZATORE = 3,
				PESAPONTE = 4,
				/// <summary>
				/// Values 5 to 11 have no member. Casting such a number gives an unnamed value that
				/// has no name in ExistingPrograms.
				/// </summary>
				PASSWORD = 12,
				CARICO = 13,
				SCARICO = 14,
				_3PRODOTTI = 15,
				_6PRODOTTI = 16,
				_14PRODOTTI = 17
			}
		}

		/// <summary>
		/// Column names to be hidden in data grids showing instrument settings.
		/// </summary>
		public static class ColumnsToBeHidden
		{
			/// <summary>
			/// Name of the IpAddress column in the data grid showing the list of instrument settings.
			/// </summary>
			public const string IpAddress = "MainIPAddress";

			/// <summary>
			/// Name of the AvailableFWUpdate column in the data grid showing the list of instrument settings.
			/// </summary>
			public const string AvailableFWUpdate = "AvailableFWUpdate";
		}
		
		/// <summary>
		/// Custom instrument parameter types not seen on the hardware.
		/// </summary>
		public static class ParameterTypes
		{
			/// <summary>
			/// Parsed internally, a value containing the decimals from any value representing Divisions.DefaultValue in the header.
			/// </summary>
			public const int DecimalsOnDivisions = 100;
			
			/// <summary>
			/// A 'Boolean' type.
			/// </summary>
			public const int Bool = 101;
			
			/// <summary>
			/// Any IP part you can put into AQ component and the high part or EQUE components up to C.
			/// </summary>
			public const int IpAb = 102;

			/// <summary>
			/// CQUE component of any IP. Fixed to 139 for all instruments except Atex, which was changed by the customer.
			/// </summary>
			public const int IpCd = 103;

			/// <summary>
			/// Parsed internally, a value that will be used when you set it to '0' in the JALVOTOR instrument Manager,
			/// as it will replace the variable present in the header with the term 'ab_ph'.
			/// </summary>
			public const int IpPlaceholder = 104;
			
			/// <summary>
			/// A 'combo' type, with the entries being the strings found in the header.
			/// </summary>
			public const int Combo = 105;
			
			/// <summary>
			/// Used only internally to set checkboxes from and to for succesion of options.
			/// </summary>
			public const int BitArray = 106;
		}

		/// <summary>
		/// List of modbus registers used by the software. Please refer to instrument manuals for more information on each of them.
		/// </summary>
		public static class Registers
		{
			/// <summary>
			/// WOM only.
			/// </summary>
			public const ushort ModbusEchoRegister_1 = 50;

			/// <summary>
			/// WOM only.
			/// </summary>
			public const ushort ModbusEchoRegister_2 = 51;
			
			/// <summary>
			/// WOM only.
			/// </summary>
			public const ushort ModbusEchoRegister_3 = 52;
			
			/// <summary>
			/// Automatic channel selector enabler.
			/// </summary>
			public const ushort SelChAuto = 76;

			/// <summary>
			/// A bunch of data that must be parsed on an as-needed basis by the client.
			/// </summary>
			public const ushort TagRequest = 106;
			
			/// <summary>
			/// A 32bit value where each bit represents each channel.
			/// </summary>
			public const ushort ChannelStatus = 157;
			
			/// <summary>
			/// Each word in the value represents the status of each channel.
			/// </summary>
			public const ushort ChannelStatus16 = 158;
			
			/// <summary>
			/// <value>1</value> by default, <value>0</value> when the unit is busy, like when it's in a menu, having a weight locked or responding to a modbus command.
			/// </summary>
			public const ushort SystemReady = 162;
			
			/// <summary>
			/// When this value changes, channels offset changed in % of FS'.
			/// </summary>
			public const ushort ChannelPercentageStart = 287;

			/// <summary>
			/// Each word represents the channel offset in % of FS'.
			/// </summary>
			public const ushort ChannelPercentageStart16 = 320;
			
			/// <summary>
			/// When this value changes, channels offset changed in mV/V.
			/// </summary>
			public const ushort ChannelMvvStart = 295;

			/// <summary>
			/// Each word represents the channel offset in mV/V.
			/// </summary>
			public const ushort ChannelMvvStart16 = 328;
			
			/// <summary>
			/// MAXS, WCB and <see cref="HwType.LCB"/> models.
			/// </summary>
			public const ushort SwapRegister2_Index0 = 385;

			/// <summary>
			/// <see cref="HwType.LCB"/> model.
			/// </summary>
			public const ushort SwapRegister2_Index30 = 415;

			/// <summary>
			/// <see cref="HwType.LCB"/> model.
			/// </summary>
			public const ushort SwapRegister2_Index31 = 416;

			/// <summary>
			/// Unlock the manager area of the modbus memory. Users have access to the custom user memory, and cannot access the fw or fw configuration.
			/// </summary>
			public const ushort UnlockJALVOTORManagerRegisters = 99;

			/// <summary>
			/// Register containing the software code. Used to distinguish firmwares.
			/// </summary>
			public const ushort SoftwareCode = 114;

			/// <summary>
			/// Used to change the fw language.
			/// </summary>
			public const ushort SetCharsetRegister = 78;
			
			/// <summary>
			/// <see cref="HwType.Tlb"/> model.
			/// </summary>
			public const ushort SwapRegister0 = 50;
			
			/// <summary>
			/// <see cref="HwType.Tlb"/> model.
			/// </summary>
			public const ushort SwapRegister1 = 51;
			
			/// <summary>
			/// <see cref="HwType.Tlb"/> model.
			/// </summary>
			public const ushort SwapRegister2 = 52;
		}
	}
}
