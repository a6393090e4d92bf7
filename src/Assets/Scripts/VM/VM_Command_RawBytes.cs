/*
 * Wraps a byte sequence as a command; the enumerable is kept as given, so GetLength counts it and
 * GetBytes enumerates it again on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.VM
{
    public class VM_Command_RawBytes : VM_Command
    {
        IEnumerable<byte> Bytes;

        public override int GetLength
        {
            get
            {
                return Bytes.Count();
            }
        }

        public override void GetBytes(List<byte> output)
        {
            output.AddRange(Bytes);
        }

        public VM_Command_RawBytes(IEnumerable<byte> bytes)
        {
            Bytes = bytes;

            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);
        }
    }
}
