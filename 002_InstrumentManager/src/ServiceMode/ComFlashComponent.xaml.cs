/*
 * Hosts the firmware update panel for one serial port. The constructor builds a SerialPort from
 * the given port name and hands it, with the loaded instruments, to a view model that becomes the
 * data context. Loading the control opens that port through ModbusHelper. Button clicks and the
 * two confirmation controls forward to the view model, and Dispose closes the same port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.Ext;
using InstrumentManager.Helpers;
using InstrumentManager.Models;

namespace InstrumentManager.ServiceMode;

/// <summary>
/// Interaction logic for ComFlashComponent.xaml
/// </summary>
public partial class ComFlashComponent : UserControl, IDisposable
{
    private readonly List<Instrument> loadedInstrumentsList;
    private readonly ModbusHelper modbusHelper;
    
    private ComFlashComponentViewModel vm; 
    private readonly string port;
    private readonly SerialPort SerialPort;

    public Dictionary<string, string> FirmwareUpdateVersionSettings
    {
        set => vm.FirmwareUpdateVersionSettings = value;
    }

    public bool IsUpdating => vm.IsUpdating;
    
    public ComFlashComponent(string port, List<Instrument> loadedInstrumentsList)
    {
        InitializeComponent();
        this.port = port;
        // This single SerialPort instance is shared: the view model uses it for the update,
        // UserControl_Loaded opens it and Dispose closes it.
        SerialPort = SerialPortFactory.CreateSerialPort(port);
        vm = new ComFlashComponentViewModel(SerialPort, loadedInstrumentsList);
        DataContext = vm;
        this.loadedInstrumentsList = loadedInstrumentsList;
        modbusHelper = new ModbusHelper();
        // Boot confirmation passes the COM chosen in that control along with the event args, while
        // reboot confirmation forwards no data.
        BootConfirmUserControl.ConfirmEventHandler += (o, ea)
            => vm.ConfirmBoot(BootConfirmUserControl.SelectedCom, ea);
        RebootConfirmUserControl.ConfirmEventHandler += (o, ea)
                => vm.ConfirmReboot();
    }

    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        await modbusHelper.Open(SerialPort, false);
    }
    
    public async void StartButton_Click(object sender, RoutedEventArgs e)
    {
        await vm.ExecFWUpdate();
    }

    private void CopyButton_Click(object sender, RoutedEventArgs e)
    {
        // Clipboard.SetText rejects a null string, so a null or empty status copies nothing.
        if (!string.IsNullOrEmpty(vm.StatusText))
        {
            Clipboard.SetText(vm.StatusText);
        }
    }

    private void StatusTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        StatusTextBox.ScrollToEnd();
    }

    internal void AbortProcess()
    {
        vm.AbortProcess();
    }

    public void EnableStartButton(bool enable)
    {
        vm.EnableStartButton = enable;
    }

    //close com before switch out or disposed
    public async void Dispose()
    {
        await ModbusHelper.ClosePort(SerialPort);
    }

}
