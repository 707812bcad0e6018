/*
 * Checks that choosing a customer moves the working paths into that customer's subfolder, and that
 * ReadCustomStrings then reads its custom-conf.json. A customer without a folder makes the read
 * throw. Dispose resets AppData and re-reads the strings so later tests start from the default
 * customer.
 */
using InstrumentManager.Models;
using Xunit;

namespace Tests;

public class CustomerTests : IDisposable
{
    public void Dispose()
    {
        AppData.Reset();
        ApplicationModel.Instance.ReadCustomStrings();
    }

    // What the start does with the customer picked in the multi-customer window.
    [Fact]
    public void ChosenCustomerFolderMovesThePathsAndItsStringsAreRead()
    {
        AppData.Reset();
        var customer = Path.Combine(Constants.Paths.SubCustomersFolder, "Acme");

        Constants.Paths.UpdatePaths("Acme");
        Directory.CreateDirectory(Constants.Paths.Custom);
        File.WriteAllText(Path.Combine(Constants.Paths.Custom, "custom-conf.json"),
            "{ \"Client\": \"Acme\", \"Link\": \"http://acme.example\", \"CopyRight\": \"\", \"Footer\": \"\", \"Description\": \"\" }");
        ApplicationModel.Instance.ReadCustomStrings();

        Assert.Equal(("Acme", "http://acme.example"), (ApplicationModel.Instance.CustomClient, ApplicationModel.Instance.CustomLink));
        // The separator is part of the expected prefix, so a path in a sibling folder whose name
        // merely starts with Acme would not pass.
        Assert.All(new[] { Constants.Paths.Dbs, Constants.Paths.InstrumentsDb, Constants.Paths.FwsOld, Constants.Paths.Themes, Constants.Paths.FatalLog },
            p => Assert.StartsWith(customer + Path.DirectorySeparatorChar, p));

        Constants.Paths.UpdatePaths("Nobody");
        Assert.Throws<DirectoryNotFoundException>(ApplicationModel.Instance.ReadCustomStrings);
    }
}
