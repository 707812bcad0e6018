using System.Diagnostics;

namespace Tests;

/// <summary>
/// Runs the instrument stand-in (stubs/Instrument) on one end of a socat pty pair; Port is the other
/// end, which the program's classes open by name.
/// </summary>
sealed class InstrumentStandIn : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("instrument").FullName;
    readonly Process socat;
    readonly Process device;

    public string Port { get; }

    public InstrumentStandIn(string data = null)
    {
        Port = Path.Combine(dir, "ttyIM0");
        socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={Port}.dev"))!;
        for (int i = 0; i < 50 && !(File.Exists(Port) && File.Exists(Port + ".dev")); i++)
            Thread.Sleep(100);
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Instrument.dll"), Port + ".dev", data ?? Path.Combine(AppData.Repo, "stubs/Instrument/instrument.json"), Port })
            psi.ArgumentList.Add(arg);
        device = Process.Start(psi)!;
        device.StandardOutput.ReadLine();
    }

    /// <summary>
    /// The load on the cell, in mV/V.
    /// </summary>
    public void Load(double mvv) => device.StandardInput.WriteLine(FormattableString.Invariant($"load {mvv}"));

    public void Dispose()
    {
        foreach (var process in new[] { device, socat })
        {
            process.Kill(true);
            process.WaitForExit();
        }
        Directory.Delete(dir, true);
    }
}
