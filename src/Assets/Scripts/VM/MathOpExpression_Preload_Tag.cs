/*
 * Emits code that reads an entity field through one of several pointers in the entity's record.
 * After the record pointer is loaded from A1 at EntityId * 4 into A3, DataType picks which pointer
 * chain replaces A3, and the field is then read at Offset with the size of the stored expansion
 * mode, which is also the mode reported.
 */
using Assets.Scripts.VM.MathOps;
using M68K_CSharp;
using Scorpion.Entities;
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    class MathOpExpression_Preload_Tag : MathOpExpression_Preload_Actor
    {
        internal enum DataTypes
        {
            Generic,
            VarData,
            ControlData,
            AnimationData
        }

        DataTypes DataType;

        public MathOpExpression_Preload_Tag(int entity, DataTypes dataType, int offset, ExpansionModes expansionMode)
            : base(entity, offset, expansionMode)
        {
            DataType = dataType;
        }

        public override void Serialize(List<byte> bytes, DataRegisters dataRegister, bool fractionAllowed, out ExpansionModes expansionMode)
        {
            bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A1, EntityId * 4, AddressRegisters.A3));

            // VarData follows two pointers, displacement 68 then 176; the other three types follow
            // one. A value outside the enum leaves A3 pointing at the record itself.
            switch (DataType)
            {
                case DataTypes.Generic:
                    bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, 68, AddressRegisters.A3));
                    break;

                case DataTypes.VarData:
                    bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, 68, AddressRegisters.A3));
                    bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, 176, AddressRegisters.A3));
                    break;

                case DataTypes.AnimationData:
                    bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, 72, AddressRegisters.A3));
                    break;

                case DataTypes.ControlData:
                    bytes.AddRange(M68K.MOVE(Sizes.L, AddressRegisters.A3, 110, AddressRegisters.A3));
                    break;
            }

            bytes.AddRange(M68K.MOVE(ExpansionMode.ToSize(), AddressRegisters.A3, Offset, dataRegister));
            expansionMode = ExpansionMode;
        }
    }
}
