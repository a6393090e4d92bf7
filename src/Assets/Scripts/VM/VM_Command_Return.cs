using M68K_CSharp;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    /// <summary>
    /// A plain RTS (2 bytes), or a 26-byte stack-aware return that jumps to an address popped from
    /// the script stack.
    /// </summary>
    public class VM_Command_Return : VM_Command
    {
        /// <summary>
        /// FullLength must equal the bytes below: 6 + 6 + 2 + 2 + 4 + 4 + 2 = 26 (26-byte encoding
        /// as given by these instructions); change both together.
        /// </summary>
        public const int FullLength = 26;
        public const int SmallLength = 2;

        private bool ReturnFromStack;

        public VM_Command_Return(bool returnFromStack)
        {
            ReturnFromStack = returnFromStack;
            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);
        }

        public override int GetLength
        {
            get
            {
                if (ReturnFromStack)
                {
                    return FullLength;
                }
                else
                {
                    return SmallLength;
                }
            }
        }

        public override void GetBytes(List<byte> output)
        {
            if (ReturnFromStack)
            {
                // We need to see if there's anything in the stack
                //
                // A1(0xFF2C) = ram_stackpointer (popped value)
                // D0 = ram_stackpointer actual
                // if (ram_stackpointer (popped) > ram_stackpointer (actual)) return;

                output.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, 44, DataRegisters.D0));
                // The stack pointer at A1+44 is compared with the value at A1+48.
                output.AddRange(M68K.CMP(Sizes.L, AddressRegisters.A1, 48, DataRegisters.D0));
                // The 4-byte branch skips the 2-byte RTS, landing on the SUBQ that pops the
                // pointer.
                output.AddRange(M68K.B(ConditionCodes.GreaterThan, 6, false));
            }
            
            output.AddRange(M68K.RTS());

            if (ReturnFromStack)
            {
                // Go to the popped address
                output.AddRange(M68K.SUBQ(Sizes.L, 4, AddressRegisters.A1, 44));                // Pop ram_stackpointer = -4
                output.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, 44, AddressRegisters.A3)); // Move to A3
                // Loads the saved address stored at that stack slot into A3.
                output.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, MoveModes.An_In, AddressRegisters.A3, MoveModes.An));  // Go to address in A3
                output.AddRange(M68K.JMP(AddressRegisters.A3));                                 // Jump to address
            }
        }
    }
}
