using System.Diagnostics;
using System.Reflection;
using Xunit;

namespace Tests;

[Collection("Console")]
public class AtmelLoaderTests
{
    // Three records: 4, 2 and 16 payload bytes, each behind its 2-byte big-endian length.
    const string Image = "0004DEADBEEF0002CAFE0010000102030405060708090A0B0C0D0E0F";

    internal static string RunLoader(params string[] args)
    {
        var main = typeof(AtmelLoader.AtmelProgrammer).Assembly.EntryPoint!;
        var oldOut = Console.Out;
        var oldErr = Console.Error;
        var buffer = new StringWriter();
        Console.SetOut(buffer);
        Console.SetError(buffer);
        try
        {
            main.Invoke(null, new object[] { args });
        }
        finally
        {
            Console.SetOut(oldOut);
            Console.SetError(oldErr);
        }
        return buffer.ToString();
    }

    [Fact]
    public void WrongArgumentCountPrintsUsage()
    {
        var output = RunLoader();
        Assert.Contains("usage: atmelloader -p COMPORT -b BR FILE", output);
    }

    // Runs the loader through stubs/atmel-flash.sh against the stand-in bootloader; returns the
    // loader's output and the records the device accepted.
    static (string Output, byte[] Received) Flash(string baud, string file, string device = "")
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "InstrumentSuite.sln")))
            root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        var dir = Directory.CreateTempSubdirectory("atmel").FullName;
        try
        {
            File.WriteAllText(Path.Combine(dir, "image.hex"), Image);
            var psi = new ProcessStartInfo("bash") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var arg in new[] { Path.Combine(root, "stubs/atmel-flash.sh"), "-o", "received.bin", device, "-b", baud, file })
                if (arg != "")
                    psi.ArgumentList.Add(arg);
            psi.Environment["ATMEL_LOADER"] = Path.Combine(AppContext.BaseDirectory, "AtmelLoader.dll");
            psi.Environment["ATMEL_BOOTLOADER"] = Path.Combine(AppContext.BaseDirectory, "AtmelBootloader.dll");
            using var process = Process.Start(psi)!;
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            return (output, File.ReadAllBytes(Path.Combine(dir, "received.bin")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void UnknownPortIsRejected()
    {
        var output = RunLoader("-p", "ttyNOPE", "-b", "115200", "image.hex");
        Assert.Contains("COM-Port ttyNOPE wurde nicht gefunden!", output);
    }

    [Theory]
    [InlineData("fast", "image.hex", "Ungültige Baudrate!")]
    [InlineData("115200", "missing.hex", "Datei missing.hex konnte nicht geöffnet werden!")]
    public void BadBaudOrMissingFileSendsNothing(string baud, string file, string message)
    {
        var (output, received) = Flash(baud, file);
        Assert.Contains(message, output);
        Assert.Empty(received);
    }

    [Fact]
    public void FlashDeliversImageByteForByte()
    {
        var (output, received) = Flash("115200", "image.hex");
        Assert.Contains("Flashing Done in", output);
        Assert.Equal(Convert.FromHexString(Image), received);
    }

    [Fact]
    public void RefusedRecordIsSentAgain()
    {
        var (output, received) = Flash("57600", "image.hex", "--refuse-first");
        Assert.Contains("Flashing Done in", output);
        Assert.Equal(Convert.FromHexString(Image), received);
    }

    [Fact]
    public void DeviceThatKeepsRefusingEndsInError()
    {
        var (output, received) = Flash("115200", "image.hex", "--refuse-always");
        Assert.Contains("Fehler beim schreiben auf den Controller", output);
        Assert.DoesNotContain("Flashing Done", output);
        Assert.Empty(received);
    }
}
