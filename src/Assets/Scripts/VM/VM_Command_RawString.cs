/*
 * Emits an ASCII string with a zero terminator, adding one more zero when needed for even length:
 * "ab" and "abc" both give 4 bytes. Non-ASCII characters become '?'. The debug line is added after
 * registration, at the current VM_Offset.
 */
using M68K_CSharp;
using System.Collections.Generic;
using System.Text;

namespace Assets.Scripts.VM
{
    public class VM_Command_RawString : VM_Command
    {
        public List<byte> bytes;

        public VM_Command_RawString(string codeblockName, int codeblockLine, string s, DebugDatabase DebugInfo)
        {
            bytes = new List<byte>(Encoding.ASCII.GetBytes(s));
            bytes.Add(0x00); // NULL string terminator

            if (bytes.Count % 2 == 1)
            {
                bytes.Add(0x00); // Align
            }

            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);

            DebugInfo.AddLine(codeblockName, codeblockLine, Compiler.Compiler_Base.Instance.VM_Offset,
                $"Raw string '{s}'");
        }

        public override int GetLength
        {
            get
            {
                return bytes.Count;
            }
        }

        public override void GetBytes(List<byte> output)
        {
            output.AddRange(bytes);
        }
    }
}
