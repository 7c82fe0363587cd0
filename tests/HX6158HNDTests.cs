/*
 * Checks the HX6158HND plug-in against the stub host SDK. Its two settings raise PropertyChanged,
 * and InitParam copies them to the card only from cabinet to card. They go out as one package
 * request and one block, and come back from offset 398 of a 512-byte read. The decode RAM table
 * starts with table C and, with issmart, gains tables A and B. Every test uses the singleton card
 * from CommonConstValue, so values one test leaves on it can reach another.
 */
using System.Collections.Generic;
using ChipCommon.Enums;
using DecodeChip_HX6158HND;
using Nova.DMLayer.Common.Data;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.ScanBoard;
using Nova.SILayer.HardwareWrapper;
using PDLayer.Bin;
using Xunit;

// One class, so that its tests, which share the host's one card, run one at a time.
public class HX6158HNDTests
{
    private readonly HX6158HND chip = new HX6158HND();
    /// <summary>
    /// Not readonly because AnalysisChipRelatedData takes the card by ref.
    /// </summary>
    private ReceiverCard card = CommonConstValue.Instance.ReceiverCardInstance;

    [Fact]
    public void SettingsRaisePropertyChanged()
    {
        var names = new List<string>();
        chip.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
        chip.ShadowEliminationEnhance = 0;
        chip.ShadowEliminationLevel = 3;
        Assert.Equal(new[] { "ShadowEliminationEnhance", "ShadowEliminationLevel" }, names);
    }

    [Fact]
    public void InitParamCopiesSettingsOnlyFromCabinetToCard()
    {
        var decodeParam = card.ConstData.DecodeParam;
        chip.ShadowEliminationLevel = 3;
        chip.InitParam(TransferState.CabinetToRCV200);
        chip.ShadowEliminationEnhance = 0;
        chip.InitParam(TransferState.RCV200ToCabinet);
        // Enhance is never set true here, so true is the chip's starting value. The
        // RCV200ToCabinet call must leave the card as the first call wrote it, even after enhance
        // was changed to 0.
        Assert.Equal((true, 3u), (decodeParam.IsShadowEliminationEnhance, decodeParam.EliminatePotential));
    }

    [Theory]
    [InlineData(1, 0x0C)]
    [InlineData(0, 0x14)]
    public void GetPackagesWriteTheSettingsByte(int enhance, byte settings)
    {
        chip.ShadowEliminationEnhance = enhance;
        var request = Assert.Single(chip.GetPackages<PackageRequest>());
        Assert.Equal((0xA0, 398, settings), (request.TagAddr, request.Offset, Assert.Single(request.DataFour)));
        var block = Assert.Single(chip.GetPackages<Block>());
        Assert.Equal((0x200018Eu, settings), (block.Address, Assert.Single(block.Data)));
        // Any other type argument gives an empty list.
        Assert.Empty(chip.GetPackages<string>());
    }

    [Theory]
    [InlineData(0x0D, 1, 3, 512)]
    [InlineData(0x15, 0, 3, 512)]
    [InlineData(0x15, 1, 4, 511)]
    public void AnalysisReadsTheSettingsByteOnlyFromAFullBlock(byte settings, int enhance, int level, int length)
    {
        var read = new RecviverCardReadParam { Address200Data = new byte[length] };
        read.Address200Data[398] = settings;
        chip.AnalysisChipRelatedData(read, ref card);
        // A read with no data must not throw and must keep what the first call read.
        chip.AnalysisChipRelatedData(new RecviverCardReadParam(), ref card);
        Assert.Equal((enhance, level), (chip.ShadowEliminationEnhance, chip.ShadowEliminationLevel));
    }

    [Fact]
    public void GetDecodeRamTableMergesTableCAndWithIssmartRebuildsTablesAAndB()
    {
        var cbb = card.ConstData.DecodeParamCBB;
        cbb.DecodeRamTableA = null;
        cbb.DecodeRamTableB = null;
        Assert.Null(chip.GetDecodeRamTable(null, false));
        // Tables A and B are null, so only C's 11 digits count. The stub's CopyArrayMerge pads
        // them to "0467570000B0", six bytes, and the seventh buffer byte stays 0.
        Assert.Equal(new byte[] { 0x04, 0x67, 0x57, 0x00, 0x00, 0xB0, 0 }, chip.GetDecodeRamTable(new byte[7], false));
        Assert.Equal("0467570000B", new string(cbb.DecodeRamTableC));
        Assert.Equal((2, 0, 12u, 12u), (cbb.TimingConfigMode, cbb.DecodeParallel, cbb.ScanSwitchBaseAddr, cbb.FirstScanSwitchBaseAddr));
        cbb.BlankTime = 0x1234;
        cbb.RowChangPointEndLabCbb = 5;
        cbb.RowCtrlEnd = 6;
        // These bytes match the stub's UpdateDecodeRamTable: A is "1234" and B is "00050006".
        // Merged after C, that gives 6 + 2 + 4 = 12 bytes, so the 7-byte buffer is resized.
        Assert.Equal(new byte[] { 0x04, 0x67, 0x57, 0x00, 0x00, 0xB0, 0x12, 0x34, 0, 5, 0, 6 }, chip.GetDecodeRamTable(new byte[7], true));
        // With issmart the first scan switch address becomes 16 instead of 12.
        Assert.Equal(16u, cbb.FirstScanSwitchBaseAddr);
    }
}
