/*
 * Emits M68K code loading one entity field into a data register: the entity's pointer is read as a
 * long from A1 at EntityId * 4 into A3 (EntityId 3 uses displacement 12), then the field is read
 * from A3 at Offset, sized by the expansion mode. Fraction becomes Word, both read and reported,
 * when fractions aren't allowed.
 */
using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    public class MathOpExpression_Preload_Actor : MathOpExpression_Preload_Base
    {
        public int EntityId;
        public int Offset;
        protected ExpansionModes ExpansionMode;

        public MathOpExpression_Preload_Actor(int entity, int offset, ExpansionModes expansionMode)
        {
            EntityId = entity;
            Offset = offset;
            ExpansionMode = expansionMode;
        }

        public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
        {
            if (!fractionAllowed && ExpansionMode == ExpansionModes.Fraction)
            {
                expansionMode = ExpansionModes.Word;
            }
            else
            {
                expansionMode = ExpansionMode;
            }
            bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, EntityId * 4, AddressRegisters.A3));
            bytes.AddRange(M68K.MOVE(expansionMode.ToSize(), AddressRegisters.A3, Offset, dataRegister));
        }
    }
}
