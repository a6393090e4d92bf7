using M68K_CSharp;
using Scorpion.Entities;

namespace Assets.Scripts.VM
{
    public class VM_Variable
    {
        public int MemoryOffset;
        public bool IsLookupTable;
        public bool IsString;
        public ExpansionModes ExpansionMode;
        public Sizes M68KSize => ExpansionMode.ToSize();

        public static (VM_Variable variable, string arrayIndex) TryGet(string name) => throw new System.NotImplementedException("issue 4: script compiler");
    }

    public static class VM_Label
    {
        public static int TryGetOffset(string label, string context) => throw new System.NotImplementedException("issue 4: script compiler");
    }

    public class CompareOp
    {
        public Entities.CodeblockCommandCondition Source;
        public int Length => throw new System.NotImplementedException("issue 4: script compiler");

        public static CompareOp Parse(string left, string comparison, string right, Entities.CodeblockCommandCondition source) => throw new System.NotImplementedException("issue 4: script compiler");
    }
}

namespace Assets.Scripts.VM.MathOps
{
    public class MathOpExpression
    {
        public static void LoadArrayAddress(System.Collections.Generic.List<byte> bytes, VM_Variable variable, string arrayIndex, ref AddressRegisters register, ref int offset) => throw new System.NotImplementedException("issue 4: script compiler");
    }
}
