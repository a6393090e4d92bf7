/*
 * Emits code yielding a word-sized value for an entity: the long at displacement 80 of its record
 * minus the long at displacement 72, shifted right by four to divide by 16, so 0x150 minus 0x100
 * gives 5. A3 holds the record only until it is overwritten with the long at 72, which the SUB
 * then reads at offset 0.
 */
using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    public class MathOpExpression_Preload_Frame : MathOpExpression_Preload_Actor
    {
        public MathOpExpression_Preload_Frame(int entity, int offset)
            : base(entity, offset, ExpansionModes.Word)
        {
        }

        public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
        {
            expansionMode = ExpansionModes.Word;

            bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, EntityId * 4, AddressRegisters.A3));

            // Current animation pointer
            bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, 80, dataRegister));

            // Animation start pointer
            bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, 72, AddressRegisters.A3));

            // Sub the animation start pointer
            bytes.AddRange(M68K.SUB(Sizes.L, AddressRegisters.A3, 0, dataRegister));

            // Divide
            bytes.AddRange(M68K.LS(Directions.R, Sizes.L, 4, dataRegister));
        }
    }
}
