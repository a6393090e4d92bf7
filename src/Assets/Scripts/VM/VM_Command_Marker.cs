/*
 * Zero-length checkpoint: it records VM_Offset when created and at serialization throws unless the
 * output holds exactly that many bytes, so any earlier command whose predicted length differs from
 * what it wrote is caught here.
 */
using System.Collections.Generic;

namespace Assets.Scripts.VM
{
    public class VM_Command_Marker : VM_Command
    {
        public string Codeblock { get; }
        public int Line { get; }
        public int Offset { get; }

        public VM_Command_Marker(string codeblock, int line)
        {
            Codeblock = codeblock;
            Line = line;
            Offset = Compiler.Compiler_Base.Instance.VM_Offset;

            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);
        }

        public override int GetLength
        {
            get
            {
                return 0;
            }
        }

        public override void GetBytes(List<byte> output)
        {
            if (output.Count != Offset)
            {
                throw new SimpleException("Unknown compilation error, codeblock " + Codeblock + " line " + Line + ". Contact Scorpion Engine devs for support.");
            }
        }
    }
}
