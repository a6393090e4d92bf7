using M68K_CSharp;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.VM
{
    class VM_Command_Core : VM_Command
    {
        public CoreTypes CoreType { get; }

        /// <summary>
        /// Registers itself in the command list and logs the debug line at the current VM offset.
        /// </summary>
        public VM_Command_Core(string codeblockName, int codeblockLine, CoreTypes coreType, DebugDatabase DebugInfo)
        {
            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);
            CoreType = coreType;

            DebugInfo.AddLine(codeblockName, codeblockLine, Compiler.Compiler_Base.Instance.VM_Offset,
                $"Core operation'{coreType}'");
        }

        public override int GetLength
        {
            get
            {
                // Length is measured by serializing into a scratch list, so it always matches
                // GetBytes.
                var list = new List<byte>();
                GetBytes(list);
                return list.Count();
            }
        }

        public override void GetBytes(List<byte> output)
        {
            AddJump(output, CoreType);
        }

        /// <summary>
        /// Loads the PC-relative address just after this instruction into A0 and then jumps through
        /// the core jump table of 4-byte entries at A2, which the runtime holds.
        /// </summary>
        public static void AddJump(List<byte> output, CoreTypes coretype)
        {
            Functions_ByteSerialization.AddByte(output, 0x41); // LEA 6(PC), a0
            Functions_ByteSerialization.AddByte(output, 0xFA);
            Functions_ByteSerialization.AddByte(output, 0x00);
            Functions_ByteSerialization.AddByte(output, 0x06);

            // Core type 5 jumps to A2+20.
            output.AddRange(M68K.JMP(AddressRegisters.A2, (int)coretype * 4));
        }
    }
}
