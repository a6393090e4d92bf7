/*
 * Emits code yielding a word-sized value for an entity: after its record pointer is loaded into
 * A3, the long at displacement 72 of that record is loaded, the long at displacement 40 from A1 is
 * subtracted, and the logical shift right by four divides the difference by 16, so 0x30 gives 3.
 * Word is always reported.
 */
using Assets.Scripts.VM.MathOps;
using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    public class MathOpExpression_Preload_AnimationOffset : MathOpExpression_Preload_Actor
    {
        public MathOpExpression_Preload_AnimationOffset(int entity, int offset)
            : base(entity, offset, ExpansionModes.Word)
        {
        }

        public override void Serialize(List<byte> bytes, DataRegisters dataRegisters, bool fractionAllowed, out ExpansionModes expansionMode)
        {
            expansionMode = ExpansionModes.Word;

            bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, EntityId * 4, AddressRegisters.A3));

            // Animation pointer
            bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, 72, dataRegisters));

            // Sub the animation start pointer
            bytes.AddRange(M68K.SUB(Sizes.L, AddressRegisters.A1, 40, dataRegisters));

            // Divide
            bytes.AddRange(M68K.LS(Directions.R, Sizes.L, 4, dataRegisters));
        }
    }
}
