using System.Text;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using Xunit;

namespace Tests;

public class SectorImageTests
{
    static IEnumerable<byte> Record(string tag, int value) => Encoding.ASCII.GetBytes(tag).Concat(BitConverter.GetBytes(value));

    // The image written to a sector: ordered tag records, the SSCF tag with the CRC of the records,
    // and for a one-sector instrument the sector as read from its MENU marker on (MENU, OVER, rest of the page).
    [Fact]
    public void ImageCarriesTheMenuBlockOfAOneSectorInstrumentAndReadsBackToItsTags()
    {
        AppData.Reset();
        var menu = Constants.Tags.MenuBytes.Concat(Constants.Tags.OverBytes).Concat(Enumerable.Repeat((byte)0xFF, 240)).ToList();
        var read = Record("FSCA", 10000).Concat(menu).ToList();
        Sector Sector(int index) => new Sector { Index = index, Tags = { ["ZERO"] = 1234, ["FSCA"] = 20000 }, RawBytes = read };
        var records = Record("FSCA", 20000).Concat(Record("ZERO", 1234)).ToArray();
        var crc = CalcHelper.CalcCRCFlash(records);

        var image = new Parser().GenerateRawSectors(new List<Sector> { Sector(0) })[0];
        var images = new Parser().GenerateRawSectors(new List<Sector> { Sector(0), Sector(1) });

        Assert.Equal(records.Concat(Record("SSCF", crc)).Concat(menu), image);
        Assert.Equal(new Dictionary<string, int> { ["FSCA"] = 20000, ["ZERO"] = 1234, ["SSCF"] = crc }, SectorsManager.GetTagsFromBytes(image));
        Assert.All(images.Values, i => Assert.Equal(image.Take(image.Count - menu.Count), i));
    }

    // The Modbus frame CRC (low byte first) and the firmware file CRC (CRC-16/AUG-CCITT, FWUpdateMethods.CheckCRC).
    [Fact]
    public void CrcsGiveTheKnownValues()
    {
        Assert.Equal(new byte[] { 0xC5, 0xCD }, CalcHelper.CalcCRC_CCITT(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0, 0 }));
        Assert.Equal(unchecked((short)0xE5CC), CalcHelper.CalcCRC16(Encoding.ASCII.GetBytes("123456789")));
    }
}
