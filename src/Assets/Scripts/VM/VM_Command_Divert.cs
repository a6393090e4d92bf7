/*
 * Emits a jump to a label or fixed address, always 6 bytes: a branch plus a NOP when the
 * destination is close, else a JMP to the absolute address. The destination is resolved whenever
 * IsClose or GetBytes runs, so labels must be known by then.
 */
using System;
using System.Collections.Generic;
using M68K_CSharp;
using Scorpion.Entities;
using static Assets.Scripts.Compiler.Compiler_Base;

namespace Assets.Scripts.VM
{
    public class VM_Command_Divert : VM_Command
    {
        /// <summary>
        /// Both forms fill this length: a word-displacement branch is 4 bytes plus a 2-byte NOP,
        /// and an absolute long JMP is 6.
        /// </summary>
        internal const int LENGTH = 6;
        bool IsTunnel;
        int ThisAddress;

        public string Destination;
        public int? DestinationAddress;
        DebugDatabaseLineData DebugLine;

        public VM_Command_Divert(string destination, DebugDatabaseLineData lineData, bool isTunnel, int? destinationAddress = null)
        {
            IsTunnel = isTunnel;
            ThisAddress = Instance.VM_Offset + 2; // This will be 2 bytes into the command - it is when the jump will actually occur.

            // Blank names leave Destination null; others are trimmed and lowercased before label
            // lookup.
            if (!string.IsNullOrWhiteSpace(destination))
                Destination = destination.TrimToLowerInvariant();

            if (destinationAddress.HasValue)
                DestinationAddress = destinationAddress.Value;

            DebugLine = lineData;
            ResetDebugLine();

            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);
        }

        public void ResetDebugLine()
        {
            var destDescription = IsTunnel ? "GOSUB TO" : "GOTO";

            var destName = Destination ?? "Error";
            // An explicit address wins in the description, shown as 8-digit decimal: 4660 becomes
            // 00004660.
            if (DestinationAddress.HasValue)
                destName = $"{DestinationAddress.Value:D8}";

            DebugLine.Description = $"{destDescription} '{destName.ToUpperInvariant()}'";
        }

        public override void AddRedirects(List<int> redirects)
        {
            // Close branches hold a relative displacement; only far JMPs, which embed the absolute
            // address, add ThisAddress.
            if (IsClose)
            {
                return;
            }

            redirects.Add(ThisAddress);
        }

        public override int GetLength
        {
            get
            {
                return LENGTH;
            }
        }

        public bool IsClose
        {
            get
            {
                // Close means the offset from ThisAddress is at least -0x8000 and the absolute
                // destination is at most 0x7FFF.
                return AbsoluteDestinationOffset >= -0x8000 && AbsoluteDestination <= 0x7FFF;
            }
        }

        public int AbsoluteDestinationOffset
        {
            get
            {
                return AbsoluteDestination - ThisAddress;
            }
        }

        public int AbsoluteDestination
        {
            get
            {
                // A fixed address takes precedence over the label name.
                if (DestinationAddress != null)
                    return DestinationAddress.Value;
                
                return VM_Label.TryGetOffset(Destination, "Goto/Gosub in code");
            }
        }

        public override void GetBytes(List<byte> output)
        {
            // With ThisAddress 0x0F00 and destination 0x1000 the offset is 0x100, and the branch
            // is given 0x102.
            if (IsClose)
            {
                // Call to close address
                output.AddRange(M68K.B(ConditionCodes.True, AbsoluteDestinationOffset + 2, false));
                output.AddRange(M68K.NOP()); // Currently emulates doing something when it's in a conditional
            }
            else
            {
                // Call to far address
                output.AddRange(M68K.JMP(AbsoluteDestination));
            }
        }
    }
}
