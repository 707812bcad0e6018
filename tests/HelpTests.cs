using System.Globalization;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using Xunit;

namespace Tests;

public class HelpTests
{
    [Fact]
    public void ManualInTheUserLanguageElseTheMiniManualElseNone()
    {
        AppData.Reset();
        var culture = CultureInfo.CurrentCulture;
        IMUtilities.SetGlobalCulture(CultureInfo.GetCultureInfo("it-IT"));
        try
        {
            var docs = Directory.CreateDirectory(Constants.Paths.Docs).FullName;
            Assert.Null(IMUtilities.GetManualPdfPath());
            File.WriteAllText(Path.Combine(docs, "Mini_Manual.pdf"), "");
            Assert.Equal(Path.Combine(docs, "Mini_Manual.pdf"), IMUtilities.GetManualPdfPath());
            File.WriteAllText(Path.Combine(docs, "it_Manual.pdf"), "");
            Assert.Equal(Path.Combine(docs, "it_Manual.pdf"), IMUtilities.GetManualPdfPath());
        }
        finally
        {
            IMUtilities.SetGlobalCulture(culture);
        }
    }
}
