using System.Collections.Generic;
using Assets.Scripts.VM;

namespace Assets.Scripts.Compiler
{
    public enum Compilers
    {
        amiga,
        neogeo
    }

    /// <summary>
    /// An open if, while, for or foreach whose destinations are patched when its end is reached.
    /// </summary>
    public class IfStackEntry
    {
        public VM_Command_If LastIf;
        /// <summary>The command that opened the block: if, while, for or foreach.</summary>
        public string Type;
        public VM_Command_Divert ElseDivert;
        public VM_Command_Foreach Foreach;
        public int Start;
    }

    /// <summary>
    /// What every compiler shares: the script commands being built and where they are.
    /// </summary>
    public class Compiler_Base
    {
        /// <summary>The compiler being built.</summary>
        public static Compiler_Base Instance;

        public List<VM_Command> VM_Commands = new List<VM_Command>();
        public int VM_Offset;
        public List<IfStackEntry> VM_IfStack = new List<IfStackEntry>();
        public DebugDatabase DebugInfo = new DebugDatabase();
        internal Dictionary<string, VM_Variable> Variables = new Dictionary<string, VM_Variable>();
        internal Dictionary<string, int> Labels = new Dictionary<string, int>();
        public bool DebugMode;

        public Compiler_Base(bool debugMode)
        {
            Instance = this;
            DebugMode = debugMode;
        }
    }
}
