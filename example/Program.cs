// Plays the host's part: finds the HX6158H plug-in by its [ChipPlugin] attribute and calls it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ChipCommon.Attributes;
using ChipCommon.Enums;
using ChipCommon.Interfaces;
using Nova.DMLayer.Common.Data;
using Nova.DMLayer.Object.ScanBoard;
using Nova.PDLayer.Plugins.ChipCommon.Abstracts;
using Nova.SILayer.HardwareWrapper;
using PDLayer.Bin;

// The first two arguments are the enhance and level settings; after them, "smart" turns on issmart
// for the RAM table, and any other argument is taken as a scan-board dump file.
if (args.Length < 2)
{
    Console.WriteLine("usage: dotnet run --project example -- <enhance 0|1> <level> [scan-board dump file] [smart]");
    return;
}
// Types without the attribute give null through ?. and are skipped; First throws
// InvalidOperationException when no type names HX6158H.
Type type = Assembly.Load("DecodeChip_HX6158HND").GetTypes().First(t => t.GetCustomAttribute<ChipPluginAttribute>()?.ChipName == "HX6158H");
var chip = (CodeChipAbstract)Activator.CreateInstance(type);
chip.PropertyChanged += (sender, e) => Console.WriteLine("PropertyChanged " + e.PropertyName);
string[] settings = { "ShadowEliminationEnhance", "ShadowEliminationLevel" };
for (int i = 0; i < 2; i++)
{
    // Sets enhance, then level, by property name. int.Parse throws on non-numeric input, and the
    // handler attached above prints any PropertyChanged these setters raise.
    type.GetProperty(settings[i]).SetValue(chip, int.Parse(args[i]));
}

// The host's single shared card; InitParam and the calls below write into it, so it is read only
// after them.
var card = CommonConstValue.Instance.ReceiverCardInstance;
// In this direction the tests show the chip's settings copied into the card's DecodeParam.
chip.InitParam(TransferState.CabinetToRCV200);
var decodeParam = card.ConstData.DecodeParam;
Console.WriteLine($"DecodeParam: enhance {decodeParam.IsShadowEliminationEnhance}, level {decodeParam.EliminatePotential}");

var communication = (ICommunication2)chip;
// The plug-in picks its packages by the type argument; the tests show one PackageRequest and one
// Block.
foreach (var request in communication.GetPackages<PackageRequest>())
{
    Console.WriteLine($"PackageRequest: tag {request.TagAddr:X}, offset {request.Offset}, data {Convert.ToHexString(request.DataFour)}");
}
foreach (var block in communication.GetPackages<Block>())
{
    Console.WriteLine($"Block: address {block.Address:X}, data {Convert.ToHexString(block.Data)}");
}

// The stub grows this zeroed 16-byte buffer when the merged table is longer, so use the returned
// array.
byte[] ramtable = ((IDecodeCbbInterface)chip).GetDecodeRamTable(new byte[16], args.Skip(2).Contains("smart"));
var cbb = card.ConstData.DecodeParamCBB;
Console.WriteLine($"DecodeRamTableC {new string(cbb.DecodeRamTableC)}, ScanSwitchBaseAddr {cbb.ScanSwitchBaseAddr}, FirstScanSwitchBaseAddr {cbb.FirstScanSwitchBaseAddr}");
Console.WriteLine("RAM table: " + Convert.ToHexString(ramtable));

// Only the first such argument is used as the dump.
string dump = args.Skip(2).FirstOrDefault(arg => arg != "smart");
if (dump != null)
{
    // The tests show the settings read back from byte 398 only when the data is exactly 512 bytes
    // long.
    var read = new RecviverCardReadParam { Address200Data = File.ReadAllBytes(dump) };
    ((IConvertChipReadDataFromScanBoard)chip).AnalysisChipRelatedData(read, ref card);
    Console.WriteLine(string.Join(", ", settings.Select(name => name + " " + type.GetProperty(name).GetValue(chip))));
}
