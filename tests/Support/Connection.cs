using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Methods;
using InstrumentManager.Models;
using InstrumentManager.ViewModels;
using InstrumentManager.Windows;
using Xunit;

namespace Tests;

/// <summary>
/// The connection window's steps on the stand-in's port, as its handlers take them.
/// </summary>
static class Connection
{
    /// <summary>
    /// The identity read as the port scan reads it on each port (ModbusHelper.SearchForSerialIdentities).
    /// </summary>
    public static async Task<ModbusIdentity> ReadIdentity(string portName)
    {
        var port = SerialPortFactory.CreateSerialPort(portName);
        var modbus = new ModbusHelper();
        Assert.True(await modbus.Open(port));
        var identity = await new ModbusIdentityMethods(modbus).ReadIdentityProcedure(port);
        await ModbusHelper.ClosePort(port);
        return identity;
    }

    /// <summary>
    /// ConnectionWindow's Download button, or its New button (DownloadButton_Click or NewButton_Click on the
    /// identity selected: the instrument checked, its configuration and shown custom tabs read) and
    /// MainWindow's HandleNewConnection after it (opened, its parameters and services made anew and given
    /// the values read).
    /// </summary>
    public static async Task<Instrument> Download(string portName, ConnectionWindow.ExitCodeType button = ConnectionWindow.ExitCodeType.Download)
    {
        var window = await Press(portName, button);
        for (var until = DateTime.Now.AddSeconds(60); window.ExitCode != button; await Task.Delay(100))
            Assert.True(DateTime.Now < until);

        var instrument = window.WorkingInstrument;
        ApplicationModel.Instance.OpenedInstrument = instrument;
        await new Parser().PopulateParameters(instrument);
        new ParameterHelper().UpdateValuesAfterReading(instrument);
        return instrument;
    }

    /// <summary>
    /// The button pressed on the identity read on the port; watch sees the window's view model change.
    /// </summary>
    public static async Task<ConnectionWindow> Press(string portName, ConnectionWindow.ExitCodeType button, PropertyChangedEventHandler? watch = null)
    {
        var window = (ConnectionWindow)RuntimeHelpers.GetUninitializedObject(typeof(ConnectionWindow));
        var viewModel = new ConnectionWindowViewModel { SelectedIdentity = await ReadIdentity(portName) };
        viewModel.PropertyChanged += watch;
        Set(window, "viewModel", viewModel);
        Set(window, "modbusHelper", new ModbusHelper());
        Set(window, "sectorsManager", new SectorsManager());
        typeof(ConnectionWindow).GetMethod(button + "Button_Click", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(window, new object[2]);
        return window;
    }

    static void Set(object window, string field, object value) =>
        typeof(ConnectionWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, value);
}
