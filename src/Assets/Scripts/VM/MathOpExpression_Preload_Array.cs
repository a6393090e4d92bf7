/*
 * Emits code that reads one element of a named array variable into a data register. The register
 * is zeroed first, so a byte or word read leaves its upper bits clear. Addressing starts at A0, or
 * at the pointer loaded from A1 at displacement 36 for a lookup table, and LoadArrayAddress folds
 * the index into the base register and displacement.
 */
using Assets.Scripts.VM.MathOps;
using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    public class MathOpExpression_Preload_Array : MathOpExpression_Preload_Base
    {
        public string Variable;
        public string ArrayIndex;

        public MathOpExpression_Preload_Array(string variable, string arrayIndex)
        {
            Variable = variable;
            ArrayIndex = arrayIndex;
        }

        public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
        {
            var (variable, _) = VM_Variable.TryGet(Variable);

            // MemoryOffset is scaled by two, so MemoryOffset 5 starts at displacement 10.
            var offset = variable.MemoryOffset * 2;
            var registerOrLocation = AddressRegisters.A0;

            // Clear the value
            bytes.AddRange(M68K.MOVEConstant(Sizes.L, 0, dataRegister));

            if (variable.IsLookupTable) // If lookup, assume a1
            {
                bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, 36, AddressRegisters.A3)); // Move lookup table start into A3
                registerOrLocation = AddressRegisters.A3;
            }

            // Both arguments are passed by ref, so the read below uses whatever register and
            // displacement this call leaves.
            MathOpExpression.LoadArrayAddress(bytes, variable, ArrayIndex, ref registerOrLocation, ref offset);

            if (!fractionAllowed && variable.ExpansionMode == ExpansionModes.Fraction)
            {
                // We need to move it as a word
                expansionMode = ExpansionModes.Word;
                bytes.AddRange(M68K.MOVE(Sizes.W, registerOrLocation, offset, dataRegister));
            }
            else
            {
                expansionMode = variable.ExpansionMode;
                bytes.AddRange(M68K.MOVE(variable.M68KSize, registerOrLocation, offset, dataRegister));
            }
        }
    }
}
