using System.Reflection;
using System.Windows.Documents;
using InstrumentManager.Helpers;

namespace Tests;

/// <summary>
/// A document the program's Printer builds, as its print methods build it before handing it to the
/// print dialog (nothing is sent), read back as one line per table row: the cells' texts joined by " | ".
/// </summary>
static class Document
{
    public static List<string> Rows(string builder, params object[] args)
    {
        var document = (FlowDocument)typeof(Printer).GetMethod(builder, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        return document.Blocks.OfType<Table>().SelectMany(t => t.RowGroups).SelectMany(g => g.Rows)
            .Select(r => string.Join(" | ", r.Cells.Select(c => string.Concat(c.Blocks.OfType<Paragraph>().SelectMany(p => p.Inlines.OfType<Run>()).Select(x => x.Text)))))
            .ToList();
    }
}
