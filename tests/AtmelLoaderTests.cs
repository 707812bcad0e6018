using System.Reflection;
using Xunit;

namespace Tests;

[Collection("Console")]
public class AtmelLoaderTests
{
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
}
