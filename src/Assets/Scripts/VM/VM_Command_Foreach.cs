/*
 * Emits a 4-byte long holding Destination, read only at serialization so it can be set later; the
 * constructor registers the command and advances VM_Offset itself.
 */
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    public class VM_Command_Foreach : VM_Command
    {
        public int Destination;

        public override int GetLength
        {
            get
            {
                return 4;
            }
        }

        public override void GetBytes(List<byte> output)
        {
            Functions_ByteSerialization.AddLong(output, Destination);
        }

        public VM_Command_Foreach()
        {
            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);
            Compiler.Compiler_Base.Instance.VM_Offset += GetLength;
        }
    }
}
