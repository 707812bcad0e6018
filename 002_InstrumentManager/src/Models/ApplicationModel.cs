/*
 * Holds the application's shared state as one lazily created instance that view models bind to
 * through property-change notifications. The constructor resets connection and calibration state,
 * builds the configuration helper from the DAO field and reads branding strings from a JSON file,
 * so a missing or malformed file stops the instance from being created. LoadRulesDll first
 * promotes a pending rules DLL over the current one, then loads it and keeps a dynamic instance of
 * its Rules type. Many setters also raise change events for the computed properties that read
 * their field, such as the connection flag refreshing the button text, sync and calibration flags.
 */
using InstrumentManager.Configurations;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Interfaces;
using InstrumentManager.Properties;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace InstrumentManager.Models
{
    /// <summary>
    /// In IM implemented the singleton used to guarantee that exist just one instance of application model used to fetch data.
    /// ApplicationModel contains all important app status variables and other important class instances.
    /// </summary>
    public class ApplicationModel : ObservableObject
    {
        #region Attributes

        /// <summary>
        /// Private constructor of the singleton
        /// </summary>
        private ApplicationModel()
        {
            // The setter raises its dependent notifications here too, but no view is bound yet
            // because the instance is still being created.
            IsConnectedInstrument = false;
            InstrumentList = new List<Instrument>();
            CurrentRealCalibration = new List<RealCalibrationPoint>();

            MProfiles = new ObservableCollection<Profile>();

            // Field initializers run before the constructor body, so configurationsDao is already
            // constructed when it is passed to the helper.
            configurationHelper = new ConfigurationsHelper(configurationsDao);

            // Any exception from reading or parsing the branding file leaves the constructor.
            // Lazy<T> in its default thread-safe mode caches that exception, so every later access
            // to Instance rethrows it.
            ReadCustomStrings();
        }

        #endregion

        #region Singleton

        /// <summary>
        /// In ApplicationModel implemented the singleton used to guarantee that exist just one instance
        /// of application model used to fetch data.
        /// </summary>
        private static readonly Lazy<ApplicationModel> lazy =
            new Lazy<ApplicationModel>(() => new ApplicationModel());

        /// <summary>
        /// The first read runs the private constructor under Lazy's default locking, so concurrent
        /// first callers share one instance.
        /// </summary>
        public static ApplicationModel Instance { get { return lazy.Value; } }

        #endregion

        #region Configurations

        /// <summary>
        /// Readonly and assigned in the constructor, so it always wraps the same configurationsDao
        /// instance for the life of the application.
        /// </summary>
        public readonly ConfigurationsHelper configurationHelper;
        public readonly ConfigurationsDao configurationsDao = new ConfigurationsDao();

        /// <summary>
        /// Fills the static branding fields that the CustomClient, CustomLink, CustomCpright,
        /// CustomFooter and CustomDescription getters return. It is public, so calling it again
        /// re-reads the file and overwrites the shared values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void ReadCustomStrings()
        {
            string jsonContent = File.ReadAllText(Path.Combine(Constants.Paths.Custom, "custom-conf.json"));
            JObject jsonObject = JObject.Parse(jsonContent);

            // Each of the five keys must be present. An absent key yields a null token, and
            // calling ToString on it throws a NullReferenceException.
            customClient = jsonObject["Client"].ToString();
            customLink = jsonObject["Link"].ToString();
            customCpright = jsonObject["CopyRight"].ToString();
            customFooter = jsonObject["Footer"].ToString();
            customDescription = jsonObject["Description"].ToString();
        }

        #endregion

        #region DLL LOAD

        /// <summary>
        /// Swaps in a pending rules DLL, then loads the rules DLL and keeps an instance of its
        /// Rules type in DLLRuleClass. The swap has to come before the load, because
        /// a loaded assembly keeps its file locked for the rest of the process.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void LoadRulesDll()
        {

            FileInfo fii, fi;

            // fi is the DLL that gets loaded. fii is a pending replacement that is moved over fi
            // at the next start if it exists.
            fi = new FileInfo(System.IO.Path.Combine(Constants.Paths.BaseAppData, Constants.DLL_FILE));
            fii = new FileInfo(System.IO.Path.Combine(Constants.Paths.BaseAppData, Constants.DLL_TEST_FILE));

            // Without a pending file the swap is skipped, and the current DLL is loaded as is.
            if (fii.Exists)
            {
                Log.ForContext<ApplicationModel>().Information("Default rules File will be used.");

                // CHECK SWAP FILES - IF THERE IS A DLL TEST FILE THIS SHOULD BE DELETED
                try
                {
                    // Opening both files with FileShare.None and closing them at once is a lock
                    // probe. Any other open handle makes Open throw an IOException. A missing
                    // current DLL throws FileNotFoundException, which is also an IOException, so
                    // that case takes the same early return.
                    using (FileStream aFile = fi.Open(FileMode.Open, FileAccess.Read, FileShare.None)) aFile.Close();
                    using (FileStream aFile = fii.Open(FileMode.Open, FileAccess.Read, FileShare.None)) aFile.Close();
                }
                catch (System.IO.IOException ioExc)
                {
                    // Item is being used by another program.
                    Log.ForContext<ApplicationModel>().Warning("Try to restart I-M app. To complete the reload.");
                    // Returning here skips the load entirely, so DLLRuleClass keeps whatever value
                    // it already had, null on a first run.
                    return;

                }

                // Delete runs before Move because File.Move fails when the destination exists. If
                // the move then fails, the load below finds no file at fi and ends in the shutdown
                // path.
                try
                {
                    // Delete Current Rule DLL
                    fi.Delete();
                    // Moves Rule File to Operating App
                    System.IO.File.Move(fii.FullName, fi.FullName);
                    Log.ForContext<ApplicationModel>().Information("RULE DLL FILE REPLACED ON NEXT RUN : COMPLETED");
                }
                catch (Exception e)
                {
                    Log.ForContext<ApplicationModel>().Fatal(e, "Unrecognized rules File was detected.");
                }
            }


            try
            {
                // Assembly.LoadFile needs an absolute path, which FullName provides. A missing or
                // invalid file throws into the catch below.
                var dll = System.Reflection.Assembly.LoadFile(fi.FullName);
                // Types are matched on the short name only, so a Rules class in any namespace
                // qualifies. If several match, the last one instantiated is kept.
                foreach (var type in dll.GetExportedTypes())
                {
                    if (type.Name == "Rules") // type is class
                    {
                        // CreateInstance needs a public parameterless constructor. Members are
                        // then resolved at run time through dynamic, so a missing member only
                        // fails when a caller uses it.
                        dynamic rule_class = Activator.CreateInstance(type);
                        DLLRuleClass = rule_class;
                    }
                }
            }
            catch (Exception e)
            {
                IMUtilities.ShowMessageError(Warnings.E034);

                Log.ForContext<ApplicationModel>().Fatal(e, "Unrecognized rules File was detected.");

                // Shutdown goes through the dispatcher, so it runs on the UI thread even when
                // LoadRulesDll is called from another thread. It blocks until the shutdown call
                // returns.
                Application.Current.Dispatcher.Invoke(() => {
                    Application.Current.Shutdown();
                });
            }



        }

        public string MainTitle
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // Goes through Instance, which is this same object. Equals throws if the Client
                // value read from the JSON is null.
                if (Instance.CustomClient.Equals(Constants.PELRENIA_CUSTOM_CLIENT))
                {
                    return string.Format("FEMTO Result AD {0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
                }
                else
                {
                    return string.Format("Instrument Manager {0}.{1}.{2}", version.Major, version.Minor, version.Build);
                }
            }
        }

        #endregion


        #region Atributes

        //Aux attributes
        private ObservableCollection<TabItem> homeTabItems;
        /// <summary>
        /// Replacing the collection raises a change event. Adding or removing tabs is reported by
        /// the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<TabItem> HomeTabItems {
            get { return homeTabItems; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                homeTabItems = value;
                OnPropertyChanged("HomeTabItems");
            }
        }

        private TabItem selectedTab;
        public TabItem SelectedTab {
            get { return selectedTab; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                selectedTab = value;
                OnPropertyChanged("SelectedTab");
            }
        }

        /// <summary>
        /// Forces every Visibility binding on the labels in each tab header to re-read its source.
        /// This is needed when the source value changed without raising a change event. It throws
        /// if HomeTabItems is null.
        /// </summary>
        public void RefreshTabErrorStatus()
        {
            foreach (TabItem tb in HomeTabItems)
            {
                // Each tab header must be a StackPanel, or the cast throws InvalidCastException.
                StackPanel sp = (StackPanel) tb.Header;
                // The foreach casts every child to Label, so any other kind of element in the
                // header throws InvalidCastException.
                foreach (Label l in sp.Children)
                {
                    BindingExpression be = l.GetBindingExpression(Label.VisibilityProperty);
                    if (be != null)
                        be.UpdateTarget();

                }
            }
        }

        /// <summary>
        /// Recomputes the unsynced-changes flag through ParameterHelper. Sync is marked expired
        /// only when values changed, an instrument is connected and InitValues is set. For example,
        /// connected with changes but InitValues false gives false.
        /// </summary>
        public void RefreshRealTimeSyncExpired()
        {
            HasAnyValueChanged = new ParameterHelper().HasSomeValueChanged();

            if (HasAnyValueChanged && IsConnectedInstrument && InitValues)
                RealTimeSyncExpired = true;
            else
                RealTimeSyncExpired = false;
        }

        private bool initValues;
        public bool InitValues
        {
            get { return initValues; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                initValues = value;
                OnPropertyChanged("InitValues");
            }
        }

        //General attributes
        private bool isConnectedInstrument;
        /// <summary>
        /// Besides its own change, this raises every computed property whose getter reads the
        /// connection flag, so bound views refresh them together.
        /// </summary>
        public bool IsConnectedInstrument
        {
            get { return isConnectedInstrument; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                isConnectedInstrument = value;
                OnPropertyChanged("IsConnectedInstrument");
                OnPropertyChanged("IsNotConnectedInstrument");
                OnPropertyChanged("IsInstrumentConnectedString");
                OnPropertyChanged("ShowChangeProgram");
                OnPropertyChanged("IsOwCalibrationActive");
                OnPropertyChanged("RealTimeSyncExpired");
                OnPropertyChanged("IsRealCalibrationEnabled");
            }
        }


        private DateTime? lastConnectionTime;
        public DateTime? LastConnectionTime
        {
            get { return lastConnectionTime; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                lastConnectionTime = value;
                OnPropertyChanged("LastConnectionTime");
            }
        }

        public bool IsNotConnectedInstrument
        {
            get { return !isConnectedInstrument; }
        }

        /// <summary>
        /// Gives the text of the connect toggle: the disconnect message while connected and the
        /// connect message otherwise.
        /// </summary>
        public string IsInstrumentConnectedString
        {
            get
            {
                if (isConnectedInstrument)
                    return Messages.Disconnect;
                else
                    return Messages.Connect;
            }
        }

        private bool starting;

        public bool Starting
        {
            get { return starting; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set
            {
                starting = value;
                OnPropertyChanged("Starting");
            }
        }

        List<RealCalibrationPoint> currentRealCalibration;
        /// <summary>
        /// Replacing the list notifies bindings, but adding to or removing from the List itself
        /// does not.
        /// </summary>
        public List<RealCalibrationPoint> CurrentRealCalibration{
            get { return currentRealCalibration; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                currentRealCalibration = value;
                OnPropertyChanged("CurrentRealCalibration");
            }
        }

        private int realCalibrationMaxPoints;
        public int RealCalibrationMaxPoints{
            get { return realCalibrationMaxPoints; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set{
                realCalibrationMaxPoints = value;
                OnPropertyChanged("RealCalibrationMaxPoints");
            }
        }

        public bool IsRealCalibrationEnabled
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get
            {
                // A missing LenghtAdjustMode parameter counts as enabled. A value of 2 disables
                // real calibration, and without a connection it is always off. The connection
                // setter raises it; a change of the parameter is refreshed through
                // RefreshRealCalibrationEnabled.
                Parameter selected = new ParameterHelper().GetParameter("LenghtAdjustMode");

                if (isConnectedInstrument)
                {
                    if (selected == null)
                        return true;
                    else
                        return selected.CurrentIntValue != 2;
                }
                return false;
            }
        }

        /// <summary>
        /// True only when real calibration is enabled and the opened instrument's selected hardware
        /// code maps to LCB. For example, connected with LenghtAdjustMode 1 and an LCB code gives
        /// true, while mode 2 gives false whatever the hardware is.
        /// </summary>
        public bool IsCalibrationTaratEnabled
        {
            get
            {
                if (IsRealCalibrationEnabled)
                    if (OpenedInstrument != null)

                        return IMUtilities.TypeFromCode(OpenedInstrument.SelectedHwCode.Code) == HwType.LCB;
                    else
                        return false;
                else
                    return false;
            }
        }

        /// <summary>
        /// The getter reads a parameter that is not observable from here, so callers invoke this
        /// after that parameter changes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]public void RefreshRealCalibrationEnabled()
        {
            OnPropertyChanged("IsRealCalibrationEnabled");
        }



        private Configuration activeConfiguration;
        /// <summary>
        /// Also raises IsConfigurationSaved and IsConfigurationActive, which are both derived from
        /// this value.
        /// </summary>
        public Configuration ActiveConfiguration
        {
            get { return activeConfiguration; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                activeConfiguration = value;
                OnPropertyChanged("ActiveConfiguration");
                OnPropertyChanged("IsConfigurationSaved");
                OnPropertyChanged("IsConfigurationActive");
            }
        }

        public bool IsConfigurationActive
        {
            get { return !(ActiveConfiguration is null); }
        }

        /// <summary>
        /// A configuration counts as saved only when one is active and its ConfName is non-empty.
        /// An active but unnamed configuration reads as unsaved.
        /// </summary>
        public bool IsConfigurationSaved
        {
            get {
                if (IsConfigurationActive) return !string.IsNullOrEmpty(ActiveConfiguration.ConfName);
                else return false;
            }
        }


        private dynamic dllRuleClass;
        /// <summary>
        /// Set by LoadRulesDll. It is dynamic, so calls on it bind at run time and fail only when
        /// they run.
        /// </summary>
        public dynamic DLLRuleClass
        {
            get { return dllRuleClass; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                dllRuleClass = value;
                OnPropertyChanged("DLLRuleClass");
            }
        }

        private List<Instrument> instrumentList;
        /// <summary>
        /// Only replacing the list raises a change event. Edits to its items are not reported.
        /// </summary>
        public List<Instrument> InstrumentList
        {
            get { return instrumentList; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set
            {

                instrumentList = value;

              
                OnPropertyChanged("InstrumentList");
            }
        }


        private Instrument openedInstrument;
        /// <summary>
        /// Raises each computed property that reads the opened instrument, so bound views refresh
        /// the selection, password, program and tare-calibration states.
        /// </summary>
        public Instrument OpenedInstrument
        {
            get { return openedInstrument; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {

                openedInstrument = value;
                OnPropertyChanged("OpenedInstrument");
                OnPropertyChanged("IsSelectedInstrument");
                OnPropertyChanged("CanPasswordAuthenticate");
                OnPropertyChanged("ShowChangeProgram");
                OnPropertyChanged("IsCalibrationTaratEnabled");
            }
        }

        /// <summary>
        /// An instrument counts as selected only when one is opened and its Name is non-empty.
        /// </summary>
        public bool IsSelectedInstrument
        {
            get
            {
                if (OpenedInstrument == null) return false;
                else return !string.IsNullOrEmpty(OpenedInstrument.Name);
            }
        }

        private bool showHeaderLabel;
        public bool ShowHeaderLabel {
            get {return showHeaderLabel; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                showHeaderLabel = value;
                OnPropertyChanged("ShowHeaderLabel");
            }
        }

        /// <summary>
        /// A plain auto-property, so setting it raises no change event.
        /// </summary>
        public string FileOnStartup { get; set; }

        private ObservableCollection<Profile> mProfiles;
        /// <summary>
        /// The constructor starts it empty. Item changes notify through the collection, and
        /// replacing it notifies through this setter.
        /// </summary>
        public ObservableCollection<Profile> MProfiles
        {
            get { return mProfiles; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set{

                mProfiles = value;
                OnPropertyChanged("MProfiles");
            }
        }

        private Profile managedProfile;

        public Profile ManagedProfile
        {
            get { return managedProfile; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                managedProfile = value;
                OnPropertyChanged("ManagedProfile");
            }
        }

        private bool realTimeSyncExpired;

        public bool RealTimeSyncExpired
        {
            get {
                // While disconnected this reads false whatever the stored flag is. Reconnecting
                // can therefore surface an expired state that was stored earlier.
                if (isConnectedInstrument)
                    return realTimeSyncExpired;
                else
                    return false;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set{
                realTimeSyncExpired = value;
                OnPropertyChanged("RealTimeSyncExpired");
            }
        }

        /// <summary>
        /// Requires both a connection and an opened instrument, and the selected hardware code must
        /// map to LCB.
        /// </summary>
        public bool ShowChangeProgram
        {
            get {
                if (IsConnectedInstrument && OpenedInstrument != null)
                {
                    return IMUtilities.TypeFromCode(OpenedInstrument.SelectedHwCode.Code) == HwType.LCB;
                }
                else
                    return false;
            }
        }


        /// <summary>
        /// Requires an opened instrument whose selection is legal and whose approval allows
        /// password login. With no opened instrument it is false.
        /// </summary>
        public bool CanPasswordAuthenticate
        {
            get {
                if (OpenedInstrument != null)
                    return OpenedInstrument.SelectedIsLegal &&
                    (OpenedInstrument.SelectedApproval.PasswordLoginPermitted);
                else
                    return false;
                    
                }
        }


        /// <summary>
        /// The branding fields are static, so the values are shared across the process even though
        /// the instance method ReadCustomStrings assigns them.
        /// </summary>
        private static string customLink;
        public string CustomLink
        {
            get { return customLink; }
        }

        private static string customCpright;
        public string CustomCpright
        {
            get { return customCpright; }
        }

        private static string customDescription;
        public string CustomDescription
        {
            get { return customDescription; }
        }

        private static string customFooter;
        public string CustomFooter
        {
            get { return customFooter; }
        }

        private static string customClient;

        public string CustomClient
        {
            get { return customClient; }
        }

        private bool isMainWindowBusy;

        public bool IsMainWindowBusy
        {
            get { return isMainWindowBusy; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                isMainWindowBusy = value;
                OnPropertyChanged("IsMainWindowBusy");
            }
        }

        private bool fsStepsEnabled;

        public bool FsStepsEnabled
        {
            get { return fsStepsEnabled; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                fsStepsEnabled = value;
                OnPropertyChanged("FsStepsEnabled");
            }
        }

        private bool hasAnyValueChanged;

        public bool HasAnyValueChanged
        {
            get { return hasAnyValueChanged; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {
                hasAnyValueChanged = value;
                OnPropertyChanged("HasAnyValueChanged");
            }
        }

        //FileStore
        public string TemporaryBrowseFolder;

        #endregion

        /// <summary>
        /// Creates a new upload service from a type name on each call. It returns null for a null,
        /// empty or whitespace name, or a name that cannot be resolved. Type.GetType only finds
        /// types in the calling assembly or core library unless the name is assembly-qualified.
        /// </summary>
        public static ICustomUploadInterface GetCustomUploadServiceNewInstance(string customService)
        {
            if (customService != null)
            {
                if (!string.IsNullOrEmpty(customService.Trim()))
                {
                    // The cast below throws InvalidCastException if the resolved type does not
                    // implement ICustomUploadInterface. CreateInstance throws if the type has no
                    // public parameterless constructor.
                    Type t = Type.GetType(customService);
                    if (t != null)
                        return (ICustomUploadInterface)Activator.CreateInstance(t);
                }
            }
            return null;
        }

        /// <summary>
        /// The setter is internal, so only code in this assembly can change it, and it raises no
        /// change event.
        /// </summary>
        public bool IsInternal { get; internal set; }
    }
}
