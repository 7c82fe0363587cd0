// Stand-in for the host program's SDK, which can't be had here: only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ChipCommon.Enums;
using Nova.DMLayer.Common.Data;
using Nova.DMLayer.Object;
using Nova.DMLayer.Object.Cabinet;
using Nova.DMLayer.Object.ScanBoard;

namespace ChipCommon.Attributes
{
    public class ChipPluginAttribute : Attribute
    {
        public ChipPluginAttribute(string chipName, string chipId, bool hidden, string version, string note)
        {
            ChipName = chipName;
        }

        public string ChipName { get; }
    }
}

namespace ChipCommon.Enums
{
    public enum TransferState
    {
        CabinetToRCV200,
        RCV200ToCabinet
    }
}

namespace ChipCommon.Interfaces
{
    public interface ICommunication2
    {
        List<TSource> GetPackages<TSource>();
    }

    public interface IConvertChipReadDataFromScanBoard
    {
        void AnalysisChipRelatedData(RecviverCardReadParam readScanBoardParam, ref ReceiverCard card);
    }

    public interface IDecodeCbbInterface
    {
        byte[] GetDecodeRamTable(byte[] ramtable, bool issmart);
    }
}

namespace Nova.PDLayer.Plugins.ChipCommon.Abstracts
{
    public abstract class CodeChipAbstract : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly DecodeParamCBB cbb = CommonConstValue.Instance.ReceiverCardInstance.ConstData.DecodeParamCBB;

        public abstract void InitParam(TransferState transferState);

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected T GetPackage<T>(T package)
        {
            return package;
        }

        protected void InitDecodeParam()
        {
            cbb.DecodeRamTableA = null;
            cbb.DecodeRamTableB = null;
        }

        // A plain stand-in for the host's table builder: each value as four hex digits.
        protected void UpdateDecodeRamTable(int blankTime, int rowChangPointEnd, int rowCtrlEnd)
        {
            cbb.DecodeRamTableA = blankTime.ToString("X4").ToCharArray();
            cbb.DecodeRamTableB = (rowChangPointEnd.ToString("X4") + rowCtrlEnd.ToString("X4")).ToCharArray();
        }

        protected char[] ProcessArray(char[] table, List<Tuple<int, int, int>> replaceInfo)
        {
            var result = (char[])table.Clone();
            foreach (var replace in replaceInfo)
            {
                replace.Item3.ToString("X" + replace.Item2).CopyTo(0, result, replace.Item1, replace.Item2);
            }
            return result;
        }

        protected void CopyArrayMerge(char[] c, char[] a, char[] b, ref byte[] ramtable)
        {
            string hex = "";
            foreach (char[] table in new[] { c, a, b })
            {
                if (table != null)
                {
                    hex += new string(table).PadRight(table.Length + table.Length % 2, '0');
                }
            }
            if (ramtable.Length < hex.Length / 2)
            {
                Array.Resize(ref ramtable, hex.Length / 2);
            }
            Convert.FromHexString(hex).CopyTo(ramtable, 0);
        }
    }
}

namespace Nova.DMLayer.Object
{
    public class ReceiverCard
    {
        public ConstData ConstData { get; } = new ConstData();
    }
}

namespace Nova.DMLayer.Object.Cabinet
{
    public class ConstData
    {
        public DecodeParam DecodeParam { get; } = new DecodeParam();
        public DecodeParamCBB DecodeParamCBB { get; } = new DecodeParamCBB();
    }

    public class DecodeParam
    {
        public bool IsShadowEliminationEnhance { get; set; }
        public uint EliminatePotential { get; set; }
    }

    public class DecodeParamCBB
    {
        // Sample timing, as a cabinet's configuration would give it.
        public int BlankTime { get; set; } = 40;
        public int RowChangPointEndLabCbb { get; set; } = 2;
        public int RowCtrlEnd { get; set; } = 3;
        public int TimingConfigMode { get; set; }
        public int DecodeParallel { get; set; }
        public char[] DecodeRamTableA { get; set; }
        public char[] DecodeRamTableB { get; set; }
        public char[] DecodeRamTableC { get; set; }
        public uint ScanSwitchBaseAddr { get; set; }
        public uint FirstScanSwitchBaseAddr { get; set; }
    }
}

namespace Nova.DMLayer.Object.ScanBoard
{
    public class RecviverCardReadParam
    {
        public byte[] Address200Data { get; set; }
    }
}

namespace Nova.DMLayer.Common.Data
{
    public class CommonConstValue
    {
        public static CommonConstValue Instance { get; } = new CommonConstValue();
        public ReceiverCard ReceiverCardInstance { get; } = new ReceiverCard();
    }
}

namespace Nova.SILayer.HardwareWrapper
{
    public class PackageRequest
    {
        public int TagAddr { get; set; }
        public byte[] DataFour { get; set; }
        public int Offset { get; set; }
        public int SleepTime { get; set; }
    }
}

namespace PDLayer.Bin
{
    public class Block
    {
        public byte[] Data { get; set; }
        public uint Address { get; set; }
    }

    public static class SendPackage
    {
        public static Block GetBlock(byte[] data, uint address, int unused1, int unused2, int unused3)
        {
            return new Block { Data = data, Address = address };
        }
    }
}
