using System.Globalization;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using Xunit;

namespace Tests;

public class HelpTests
{
    // Help: the manual in the user's language, else the shipped placeholder mini manual, else none
    // (the Help menu is then hidden).
    [Fact]
    public void ManualInTheUserLanguageElseTheMiniManualElseNone()
    {
        AppData.Reset();
        var culture = CultureInfo.CurrentCulture;
        IMUtilities.SetGlobalCulture(CultureInfo.GetCultureInfo("it-IT"));
        try
        {
            var docs = Constants.Paths.Docs;
            Assert.Equal(Path.Combine(docs, "Mini_Manual.pdf"), IMUtilities.GetManualPdfPath());
            File.WriteAllText(Path.Combine(docs, "it_Manual.pdf"), "");
            Assert.Equal(Path.Combine(docs, "it_Manual.pdf"), IMUtilities.GetManualPdfPath());
            Array.ForEach(Directory.GetFiles(docs), File.Delete);
            Assert.Null(IMUtilities.GetManualPdfPath());
        }
        finally
        {
            IMUtilities.SetGlobalCulture(culture);
        }
    }

    // About: the window links to the shipped customer's address, which must be absolute.
    [Fact]
    public void AboutLinksToTheCustomersAddress()
    {
        AppData.Reset();
        ApplicationModel.Instance.ReadCustomStrings();

        Assert.True(new Uri(ApplicationModel.Instance.CustomLink).IsAbsoluteUri);
    }
}
