/*
 * Static helpers that run equalization, channel-search and auto-search procedures on the opened
 * instrument through Modbus over its serial port. Most public methods pause the connection timers,
 * send one or more numbered commands or register reads and writes through a shared ModbusHelper,
 * then restart the timers with the state they saved. Results come back as a bool, an int code or a
 * nullable ushort, and each failure is logged through ShowError with the command or register
 * number and the Modbus error. Register offsets 385 and 76 are logged as 40386 and 40077, their
 * one-based holding-register numbers.
 */
using InstrumentManager.Ext;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants.Collections;
using InstrumentManager.Properties;
using Serilog;
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using static InstrumentManager.Models.ApplicationModel;

namespace InstrumentManager.Helpers
{
  class ExtendedModbus
  {
    //********************************************
    private static readonly ApplicationModel model;
    /// <summary>
    /// A single helper instance serves every method, so all calls in this class go through the same
    /// ModbusHelper.
    /// </summary>
    private static readonly ModbusHelper modbusHelper;

    //---------------------------------------

    static ExtendedModbus()
    {
      // Each method reads model.OpenedInstrument.Serialport at call time, so an instrument must
      // already be open before any method here is called.
      model = ApplicationModel.Instance;
      modbusHelper = new ModbusHelper();
    }

    /// <summary>
    /// Registra el error en el log
    /// </summary>
    /// <param name="command"></param>
    /// <param name="commandPrompt"></param>
    /// <param name="errCode"></param>
    /// <param name="echo"></param>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ShowError(int command, string commandPrompt, ModbusError errCode, int echo) => 
      Log.ForContext<ExtendedModbus>().Error($"{commandPrompt}, código: {command}, errCode: {errCode}, echo: {echo}");

    /// <summary>
    /// Set the equalization point.
    /// Writes the new point and sends the equalization command.
    /// </summary>
    /// <returns>0 if success, -1 if the point could not be written or read back, otherwise the equalization point read from the instrument</returns>
    public static async Task<int> SetEqualizationPoint(int currentPoint)
    {
      SerialPort sp = model.OpenedInstrument.Serialport;
      ushort[] writeBuffer = new ushort[] { (ushort)currentPoint };

      // The saved timer state is handed back to StartTimer on every return path, so the timers
      // resume as they were before the bus traffic.
      ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();

      //escribir nuevo puntoEqualization
      ModbusError errCode = await modbusHelper.WriteMultipleRegistersAsync(sp, 385, 1, writeBuffer, 3);
      // If the write fails, command 6050 is never sent. The timers are restarted and -1 is
      // returned.
      if (errCode != ModbusError.NoError)
      {
        await ConnectionTimers.Instance.StartTimer(timers);
        ShowError(40386, string.Format(Strings.ModbusError4, currentPoint), errCode, 0);
        return -1;
      }

      //comando 6050
      CommandResult resp = await modbusHelper.SendCommandAsync(sp, 6050, true, 416, 60000, 50);
      // The timers are restarted as soon as the command returns, before its result is checked, so
      // the failure branch below must stop them again before reading.
      await ConnectionTimers.Instance.StartTimer(timers);

      // On command failure, register 415 is read back. The method returns that value, or -1 if the
      // read failed or returned zero. For example, a read of 7 returns 7 and a read of 0 returns
      // -1. This keeps 0 reserved for the success path.
      if (resp.Error != ModbusError.NoError)
      {
        //leer equalizationPoint
        timers = await ConnectionTimers.Instance.StopTimers();
        ushort[] buffer = new ushort[1];
        errCode = await modbusHelper.ReadMultipleRegistersAsync(sp, 415, 1, buffer, 3);
        // buffer[0] is logged as the echo; it stays 0 if nothing is written into it.
        ShowError(6050, Strings.ModbusError8, resp.Error, buffer[0]);
        await ConnectionTimers.Instance.StartTimer(timers);
        return (errCode != ModbusError.NoError || buffer[0] == 0) ? -1 : buffer[0];
      }

      return 0;
    }

    /// <summary>
    /// Detiene el equalization
    /// </summary>
    /// <returns>true if success, false otherwise</returns>
    public static async Task<bool> TerminateEqualization()
    {
      ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();
      // Command 6052 is sent with the same arguments as 6050 above. On failure the echo reported
      // in the result is logged.
      CommandResult resp = await modbusHelper.SendCommandAsync(model.OpenedInstrument.Serialport, 6052, true, 416, 60000, 50);
      await ConnectionTimers.Instance.StartTimer(timers);
      if (resp.Error != ModbusError.NoError)
      {        
        ShowError(6052, Strings.ModbusError5, resp.Error, resp.Echo);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Activa la escritura del equalizationParams
    /// </summary>
    /// <returns>true if success, false otherwise</returns>
    public static async Task<bool> ActivateEqualizationFlag()
    {
      ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();
      // Unlike 6050 and 6052, command 6048 is sent with false and 0 as the third and fourth
      // arguments, and no echo is logged on failure.
      CommandResult resp = await modbusHelper.SendCommandAsync(model.OpenedInstrument.Serialport, 6048, false, 0, 60000, 50);
      await ConnectionTimers.Instance.StartTimer(timers);
      if (resp.Error != ModbusError.NoError)
      {        
        ShowError(6048, Strings.ModbusError7, resp.Error, 0);
        return false;
      }

      return true;
    }


    /// <summary>
    /// Delete the equalization Params
    /// </summary>
    /// <returns>true if success, false otherwise</returns>
    public static async Task<bool> DeleteEqualization()
    {
      ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();
      // Command 6046 follows the same pattern as ActivateEqualizationFlag.
      CommandResult resp = await modbusHelper.SendCommandAsync(model.OpenedInstrument.Serialport, 6046, false, 0, 60000, 50);
      await ConnectionTimers.Instance.StartTimer(timers);
      if (resp.Error != ModbusError.NoError)
      {        
        ShowError(6046, Strings.ModbusError2, resp.Error, 0);        
        return false;
      }

      return true;
    }

    /// <summary>
    /// Runs commands 6086 and 6088, reads register 385, then runs command 6090. The first failure
    /// restarts the timers and returns null, so a non-null result means all four steps succeeded.
    /// </summary>
    public static async Task<ushort?> SearchActiveChannels()
    {      
      ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();
      SerialPort sp = model.OpenedInstrument.Serialport;
      CommandResult resp = await modbusHelper.SendCommandAsync(sp, 6086, true, 416, 60000, 1000);
      if (resp.Error != ModbusError.NoError)
      {        
        ShowError(6086, Strings.ModbusError18, resp.Error, resp.Echo);
        await ConnectionTimers.Instance.StartTimer(timers);
        return null;
      }

      // This step uses a timeout argument of 10000 instead of 60000. Only this failure also shows
      // warning E051 to the user before logging.
      resp = await modbusHelper.SendCommandAsync(sp, 6088, true, 416, 10000, 1000);
      if (resp.Error != ModbusError.NoError)
      {
        IMUtilities.ShowMessage(Warnings.E051);
        ShowError(6088, Strings.ModbusError12, resp.Error, resp.Echo);
        await ConnectionTimers.Instance.StartTimer(timers);
        return null;
      }      

      ushort[] buffer = new ushort[1];
      ModbusError errCode = await modbusHelper.ReadMultipleRegistersAsync(sp, 385, 1, buffer, 3);
      if (errCode != ModbusError.NoError)
      {
        ShowError(40386, Strings.ModbusError13, errCode, 0);
        await ConnectionTimers.Instance.StartTimer(timers);
        return null;
      }

      // The register value is kept aside and returned only if the following command 6090 also
      // succeeds.
      ushort activeChannels = buffer[0];

      resp = await modbusHelper.SendCommandAsync(sp, 6090, true, 416, 60000, 1000);
      if (resp.Error != ModbusError.NoError)
      {
        ShowError(6090, Strings.ModbusError14, resp.Error, resp.Echo);
        await ConnectionTimers.Instance.StartTimer(timers);
        return null;
      }

      await ConnectionTimers.Instance.StartTimer(timers);
      return activeChannels;
    }

    /// <summary>
    /// Writes the given value to register 385, the same register SearchActiveChannels reads. Unlike
    /// the other methods, it does not stop or restart the connection timers.
    /// </summary>
    public static async Task<bool> WriteActiveChannel(ushort activeChannels)
    {
      SerialPort sp = model.OpenedInstrument.Serialport;
      ushort[] buffer = new ushort[] { activeChannels };
      ModbusError errCode = await modbusHelper.WriteMultipleRegistersAsync(sp, 385, 1, buffer, 3);
      if (errCode != ModbusError.NoError)
      {
        ShowError(40386, Strings.ModbusError19, errCode, 0);
        return false;
      }

      return true;
    }
    
    /// <summary>
    /// Sends command 6124, then writes 0 to register 76; a freshly allocated ushort[1] holds zero.
    /// If the command fails, the register is not written.
    /// </summary>
    public static async Task<bool> DisableAutoSearchAtStartup()
    {
      ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();
      SerialPort sp = model.OpenedInstrument.Serialport;
      CommandResult resp = await modbusHelper.SendCommandAsync(sp, 6124, true, 416, 60000, 50);
      if (resp.Error != ModbusError.NoError)
      {
        ShowError(6124, Strings.ModbusError15, resp.Error, resp.Echo);
        await ConnectionTimers.Instance.StartTimer(timers);
        return false;
      }

      ushort[] buffer = new ushort[1];
      ModbusError errCode = await modbusHelper.WriteMultipleRegistersAsync(sp, 76, 1, buffer, 3);
      // The timers restart before the write result is checked, so both outcomes leave them
      // running.
      await ConnectionTimers.Instance.StartTimer(timers);
      if (errCode != ModbusError.NoError)
      {
        ShowError(40077, Strings.ModbusError3, errCode, 0);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Mirrors DisableAutoSearchAtStartup using command 6094 and a value of 1 written to register
    /// 76.
    /// </summary>
    public static async Task<bool> EnableAutoSearchAtStartup()
    {
      ConnectionTimers.Timers timers = await ConnectionTimers.Instance.StopTimers();
      SerialPort sp = model.OpenedInstrument.Serialport;
      CommandResult resp = await modbusHelper.SendCommandAsync(sp, 6094, true, 416, 60000, 50);
      if (resp.Error != ModbusError.NoError)
      {
        ShowError(6094, Strings.ModbusError17, resp.Error, resp.Echo);
        await ConnectionTimers.Instance.StartTimer(timers);
        return false;
      }

      ushort[] buffer = new ushort[] { 1 };
      ModbusError errCode = await modbusHelper.WriteMultipleRegistersAsync(sp, 76, 1, buffer, 3);
      // Unlike the disable path, here the timers are restarted separately in the failure branch
      // and on success.
      if (errCode != ModbusError.NoError)
      {
        ShowError(40077, Strings.ModbusError16, errCode, 0);
        await ConnectionTimers.Instance.StartTimer(timers);
        return false;
      }

      await ConnectionTimers.Instance.StartTimer(timers);
      return true;
    }

    //********************************************
  }
}
