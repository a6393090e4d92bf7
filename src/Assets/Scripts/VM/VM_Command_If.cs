/*
 * Emits the comparison chain for a condition block: each CompareOp is written with a branch
 * displacement measured from its own start, toward DestinationIfTrue when it is Or-linked and
 * toward DestinationIfFalse otherwise. The start is the VM_Offset at construction, and the length
 * is measured by serializing.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Compiler;
using Assets.Scripts.Entities;
using Scorpion.Entities;
using static Assets.Scripts.Compiler.Compiler_Base;

namespace Assets.Scripts.VM
{
    public class VM_Command_If : VM_Command
    {
        public enum ConditionTypes
        {
            If,
            While,
            Else,
            For
        }

        public int DestinationIfTrue;
        public int DestinationIfFalse;

        public ConditionTypes ConditionType;
        public int StartOfCondition;
        public DebugDatabaseLineData DebugLine;

        public string Variable;
        public string Step;
        public string To;
        internal int WhileReturn;

        public List<CompareOp> CompareOps = new List<CompareOp>();

        /// <summary>
        /// Sets up a For entry: pushes a fresh IfStackEntry and keeps the loop parts as text, but
        /// adds no CompareOps and doesn't register in VM_Commands.
        /// </summary>
        public VM_Command_If(string variable, string step, string to)
        {
            var stackEntry = new IfStackEntry();
            Instance.VM_IfStack.Add(stackEntry);
            
            StartOfCondition = Instance.VM_Offset;
            ConditionType = ConditionTypes.For;

            Variable = variable;
            Step = step;
            To = to;

            stackEntry.LastIf = this;
        }

        /// <summary>
        /// Every condition is parsed before registering, and DestinationIfTrue is set to just past
        /// the comparisons, measured by serializing them here.
        /// </summary>
        public VM_Command_If(IfStackEntry ifStackEntry, IEnumerable<CodeblockCommandCondition> conditions, ConditionTypes conditionType, DebugDatabaseLineData DebugLine)
        {
            foreach (var c in conditions)
            {
                CompareOps.Add(CompareOp.Parse(c.LeftSide, c.Comparison, c.RightSide, c));
            }

            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);

            ifStackEntry.LastIf = this;
            ConditionType = conditionType;
            StartOfCondition = Instance.VM_Offset;
            this.DebugLine = DebugLine;

            // Condition texts are appended after "If " with no separator.
            this.DebugLine.Description = "If ";
            foreach (var c in conditions)
            {
                this.DebugLine.Description += c.ToString();
            }

            DestinationIfTrue = StartOfCondition + GetLength;
        }

        public override int GetLength
        {
            get
            {
                var list = new List<byte>();
                GetBytes(list);
                return list.Count;
            }
        }

        public override void GetBytes(List<byte> output)
        {
            // With start 100, two 8-byte comparisons and DestinationIfFalse 140, the displacements
            // are 40 then 32.
            var currentOffset = StartOfCondition;

            foreach (var compareOp in CompareOps)
            {
                if (compareOp.Source.ComparisonNext == ComparisonNext.Or)
                {
                    Functions_ByteSerialization.AddCompareOp(output, compareOp, DestinationIfTrue - currentOffset, false);
                }
                else
                {
                    Functions_ByteSerialization.AddCompareOp(output, compareOp, DestinationIfFalse - currentOffset, true);
                }
                currentOffset += compareOp.Length;
            }
        }
    }
}
