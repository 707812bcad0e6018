/*
 * Lists restore files from the restore data folder as grid rows and lets the user open one in a
 * recovery dialog. File names must have the form code_x_serial. A file is kept only when its first
 * part matches a hardware code from the database context and its last part parses as an integer.
 * Any other file is logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.Models;
using Serilog;

namespace InstrumentManager.Windows;

public partial class RestoreInstrumentWindow : Window
{
    public List<RecoveredConfiguration> Configurations => configurations;

    /// <summary>
    /// The same list instance is cleared and refilled. List raises no change notifications, so the
    /// grid needs an explicit Items.Refresh after a reload.
    /// </summary>
    private List<RecoveredConfiguration> configurations = new List<RecoveredConfiguration>();

    public RestoreInstrumentWindow()
    {
        InitializeComponent();
        DataContext = this;
        LoadConfigurations();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void LoadConfigurations()
    {
        configurations.Clear();
        using var ctx = new Context.IContext();
        // Hardware codes are read into memory once, so each file lookup runs against this list.
        var hwCodes = ctx.HWCodes.ToList();
        if (!Directory.Exists(Constants.Paths.RestoreDataFiles)) return;

        foreach (var file in Directory.GetFiles(Constants.Paths.RestoreDataFiles, "*.*"))
        {
            try
            {
                var name = Path.GetFileNameWithoutExtension(file);
                var parts = name.Split('_');
                // The middle part is ignored: "12_abc_345" gives code 12 and serial "345".
                if (parts.Length != 3) throw new ArgumentException();

                var hwCode = int.Parse(parts[0]);
                var serial = parts[2];

                var hw = hwCodes.Where(p => p.Code == hwCode).FirstOrDefault();
                if (hw == null) throw new Exception($"Could not find hardware with code <{hwCode}>");

                // The result is discarded. A non-numeric serial throws into the catch, and the
                // serial stays a string, so leading zeros are kept.
                int.Parse(serial);

                var hwCodeStr = parts[0];

                configurations.Add(new RecoveredConfiguration
                {
                    HardwareCode = hwCodeStr,
                    InstrumentName = hw?.DisplayName,
                    SerialNumber = serial,
                    DataOra = File.GetLastWriteTime(file),
                    FilePath = file
                });
            }
            catch (Exception e)
            {
                // A bad file is logged and the loop moves on to the next one.
                Log.ForContext<RestoreInstrumentWindow>().Error(string.Concat("Error while parsing file <", file, ">: ", e.Message));
            }
        }
    }


    private void Select_Click(object sender, RoutedEventArgs e)
    {
        var item = RestoreDataGrid.SelectedItem as RecoveredConfiguration;
        // Nothing happens when no row is selected.
        if (item == null) return;
        var window = new RecoveryWindow(item.FilePath);
        window.Owner = this;
        window.ShowDialog();
        LoadConfigurations();
        RestoreDataGrid.Items.Refresh();
        this.Close();
    }

    public class RecoveredConfiguration
    {
        public string FilePath { get; set; }
        /// <summary>
        /// Holds the file's last write time.
        /// </summary>
        public DateTime DataOra { get; set; }
        public string SerialNumber { get; set; }
        public string HardwareCode { get; set; }
        public string InstrumentName { get; set; }
    }
}
