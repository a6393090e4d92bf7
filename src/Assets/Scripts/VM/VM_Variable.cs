using System.Collections.Generic;
using Assets.Scripts.Entities;
using Assets.Scripts.Entities.Project;
using Assets.Scripts.VM.MathOps;
using M68K_CSharp;
using Scorpion.Entities;

namespace Assets.Scripts.VM
{
    /// <summary>
    /// A variable as the compiled code finds it: MemoryOffset words from A0, or from the lookup
    /// tables' start for a lookup table; Stride bytes an element.
    /// </summary>
    public class VM_Variable
    {
        public ProjectVariable Declaration;
        public int MemoryOffset;
        public int Stride;
        public bool IsLookupTable;
        public bool IsString;
        public ExpansionModes ExpansionMode;
        public Sizes M68KSize => ExpansionMode.ToSize();

        /// <summary>
        /// The variable of this name and its declaration, or nulls for none.
        /// </summary>
        public static (VM_Variable variable, ProjectVariable declaration) TryGet(string name)
        {
            Compiler.Compiler_Base.Instance.Variables.TryGetValue(name.TrimToLowerInvariant(), out VM_Variable variable);
            return (variable, variable?.Declaration);
        }
    }

    public static class VM_Label
    {
        public static int TryGetOffset(string label, string context)
        {
            if (label == null || !Compiler.Compiler_Base.Instance.Labels.TryGetValue(label, out int offset))
            {
                throw new SimpleException($"Unknown label '{label}' ({context})");
            }
            return offset;
        }
    }

    /// <summary>
    /// One condition compiled: both sides into D0 and D1, CMP.L, then a Bcc.W whose length does not
    /// depend on where it branches.
    /// </summary>
    public class CompareOp
    {
        public CodeblockCommandCondition Source;
        public int Length { get; private set; }

        MathOpExpression Left, Right;
        ConditionCodes Condition;
        bool AsFraction;

        static readonly Dictionary<string, ConditionCodes> Comparisons = new Dictionary<string, ConditionCodes>
        {
            ["=="] = ConditionCodes.Equal, ["="] = ConditionCodes.Equal, ["!="] = ConditionCodes.NotEqual, ["<>"] = ConditionCodes.NotEqual,
            ["<"] = ConditionCodes.LessThan, ["<="] = ConditionCodes.LessOrEqual, [">"] = ConditionCodes.GreaterThan, [">="] = ConditionCodes.GreaterOrEqual
        };

        public static CompareOp Parse(string left, string comparison, string right, CodeblockCommandCondition source)
        {
            if (!Comparisons.TryGetValue(comparison?.Trim() ?? "", out ConditionCodes condition))
            {
                throw new SimpleException($"Unknown comparison '{comparison}' in '{source}'");
            }
            var op = new CompareOp { Source = source, Left = MathOpExpression.Parse(left), Right = MathOpExpression.Parse(right), Condition = condition };
            op.AsFraction = op.Left.IsFraction || op.Right.IsFraction;
            var bytes = new List<byte>();
            op.Serialize(bytes, 0, true);
            op.Length = bytes.Count;
            return op;
        }

        /// <summary>
        /// Branches displacement bytes from the start of this op when the condition holds, or when
        /// it fails for branchIfFalse.
        /// </summary>
        internal void Serialize(List<byte> bytes, int displacement, bool branchIfFalse)
        {
            int start = bytes.Count;
            Left.Serialize(bytes, DataRegisters.D0, DataRegisters.D2, AsFraction);
            Right.Serialize(bytes, DataRegisters.D1, DataRegisters.D2, AsFraction);
            bytes.AddRange(M68K.CMP(Sizes.L, DataRegisters.D1, DataRegisters.D0));
            // Each condition code and its opposite differ in the lowest bit.
            ConditionCodes condition = branchIfFalse ? (ConditionCodes)((int)Condition ^ 1) : Condition;
            bytes.AddRange(M68K.B(condition, displacement - (bytes.Count - start), false));
        }
    }
}
