/*
 * Implements the HX6158H decode chip plugin, which keeps two settings, an enhance flag and a
 * level, and moves them between several places. InitParam copies them into the receiver card's
 * DecodeParam. GetPackages encodes them into one byte written at offset 398.
 * AnalysisChipRelatedData decodes that byte from read-back data. GetDecodeRamTable patches them
 * into the CBB decode RAM table and its base addresses. All four methods work through the same
 * receiver instance and the two properties.
 */
using System;
using System.Collections.Generic;
using Nova.DMLayer.Object;
using Nova.PDLayer.Plugins.ChipCommon.Abstracts;
using ChipCommon.Attributes;
using Nova.SILayer.HardwareWrapper;
using ChipCommon.Interfaces;
using Nova.DMLayer.Object.Cabinet;
using Nova.DMLayer.Object.ScanBoard;
using System.Runtime.InteropServices;
using Nova.DMLayer.Common.Data;
using ChipCommon.Enums;
using PDLayer.Bin;

namespace DecodeChip_HX6158HND
{
    [ChipPlugin("HX6158H", "1", false, "1.0.0", "")]
    public class HX6158HND : CodeChipAbstract, ICommunication2, IConvertChipReadDataFromScanBoard, IDecodeCbbInterface
    {
        /// <summary>
        /// Every method here reads or writes decode parameters through this one instance.
        /// </summary>
        private readonly ReceiverCard receiver = CommonConstValue.Instance.ReceiverCardInstance;
        private int shadowEliminationEnhance = 1;

        private int shadowEliminationLevel = 4;

        public override void InitParam(TransferState transferState)
        {
            if (transferState == TransferState.CabinetToRCV200)
            {
                receiver.ConstData.DecodeParam.IsShadowEliminationEnhance = this.ShadowEliminationEnhance > 0;
                // The byte cast keeps only the low 8 bits of the level.
                receiver.ConstData.DecodeParam.EliminatePotential = (uint)(byte)this.ShadowEliminationLevel;
            }
        }

        public int ShadowEliminationEnhance
        {
            get
            {
                return shadowEliminationEnhance;
            }
            set
            {
                shadowEliminationEnhance = value;
                // The setter raises a change notification even when the value is unchanged.
                RaisePropertyChanged("ShadowEliminationEnhance");
            }
        }

        public int ShadowEliminationLevel
        {
            get
            {
                return shadowEliminationLevel;
            }
            set
            {
                shadowEliminationLevel = value;
                RaisePropertyChanged("ShadowEliminationLevel");
            }
        }

        public List<TSource> GetPackages<TSource>()
        {
            byte SIG_GH = 0;
            // With enhance on and level 4 this gives 0x10-4 = 0x0C, with bit 0x10 clear. With
            // enhance off it gives 0x10|0x04 = 0x14.
            if (ShadowEliminationEnhance > 0)
            {
                SIG_GH = (byte)(0x10 - this.ShadowEliminationLevel);
            }
            else
            {
                SIG_GH = (byte)(0x10 | (0x8 - this.ShadowEliminationLevel));
            }

            List<TSource> result = new List<TSource>();

            // At most one branch matches, so any other TSource yields an empty list.
            if (typeof(TSource) == typeof(PackageRequest))
            {
                result.Add((TSource)(object)GetPackage<PackageRequest>(new PackageRequest { TagAddr = 0xa0, DataFour = new byte[] { SIG_GH }, Offset = 398, SleepTime = 0 }));
            }
            if (typeof(TSource) == typeof(Block))
            {
                // The address ends in 0x18E, which is 398, the same spot as the request's Offset.
                result.Add((TSource)(object)GetPackage<Block>(SendPackage.GetBlock(new byte[] { SIG_GH }, 0x200018E, 0, 0, 0)));
            }
            return result;
        }

        public void AnalysisChipRelatedData(RecviverCardReadParam readScanBoardParam, ref ReceiverCard card)
        {
            // Short or missing data leaves both properties at their current values.
            if (readScanBoardParam == null || readScanBoardParam.Address200Data == null || readScanBoardParam.Address200Data.Length < 512)
            {

                return;
            }
            var data = readScanBoardParam.Address200Data;
            // Bit 0x10 of byte 398 set means enhance is off; clear means on, as GetPackages writes it.
            ShadowEliminationEnhance = (data[398] & 0x10) == 0x10 ? 0 : 1;
            if (this.ShadowEliminationEnhance > 0)
            {
                // This reverses GetPackages: 0x0C&0xF = 12 gives 16-12 = 4, and 0x14&0xF = 4 gives
                // 8-4 = 4.
                this.ShadowEliminationLevel = 0x10 - (data[398] & 0xf);
            }
            else
            {
                this.ShadowEliminationLevel = 0x8 - (data[398] & 0xf);
            }
        }

        public byte[] GetDecodeRamTable([Optional]byte[] ramtable, [Optional]bool issmart)
        {
            // When issmart is set, the CBB parameters are recomputed before the table is built.
            if(issmart)
            {
                InitDecodeParam();
                UpdateDecodeRamTable(receiver.ConstData.DecodeParamCBB.BlankTime,
                    receiver.ConstData.DecodeParamCBB.RowChangPointEndLabCbb,
                    receiver.ConstData.DecodeParamCBB.RowCtrlEnd);
            }
            receiver.ConstData.DecodeParamCBB.TimingConfigMode = 2;
            receiver.ConstData.DecodeParamCBB.DecodeParallel = 0;
            var hexStr = "04675754408";
            
            // Only an enhance value of exactly 1 uses 0x10; any other value uses 0x18. With level
            // 4 this gives 12 or 20.
            var data = (byte)(ShadowEliminationEnhance==1?0x10 - this.ShadowEliminationLevel: 0x18 - this.ShadowEliminationLevel);

            var replaceInfo = new List<Tuple<int, int, int>>
            { Tuple.Create(0x6, 5, data-1) };
            var newRAMTableC = ProcessArray(hexStr.ToCharArray(), replaceInfo);
            receiver.ConstData.DecodeParamCBB.DecodeRamTableC = (char[])newRAMTableC.Clone();
            // The table length is rounded up to even, so a length of 11 gives 12.
            receiver.ConstData.DecodeParamCBB.ScanSwitchBaseAddr = (uint)((newRAMTableC.Length % 2 == 0) ? newRAMTableC.Length : newRAMTableC.Length + 1);
            var ramTableALen = receiver.ConstData.DecodeParamCBB.DecodeRamTableA == null ? 0 : receiver.ConstData.DecodeParamCBB.DecodeRamTableA.Length;
            // Table A's length is added before rounding, and a null table A counts as 0.
            receiver.ConstData.DecodeParamCBB.FirstScanSwitchBaseAddr = (uint)((newRAMTableC.Length + ramTableALen) % 2 == 0 ? (newRAMTableC.Length + ramTableALen) : (newRAMTableC.Length + ramTableALen + 1));

            // The CBB parameters above are already updated even when no table is given to fill.
            if (ramtable == null || ramtable.Length == 0) return ramtable;

            // Tables C, A and B are merged into the caller's ramtable.
            CopyArrayMerge(newRAMTableC, receiver.ConstData.DecodeParamCBB.DecodeRamTableA, receiver.ConstData.DecodeParamCBB.DecodeRamTableB, ref ramtable);

            return ramtable;
        }
    }
}
