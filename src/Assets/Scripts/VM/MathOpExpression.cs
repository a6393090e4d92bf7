/*
 * Parses a sum of operands once and then emits 68000 code that computes its value. Parse splits
 * the text at top-level signs, and ParseOperand turns each piece into a literal or a preload
 * object that knows how to read one value. Serialize loads the first operand into the target
 * register and each later one into a scratch register, then folds it in, converting between
 * integers and 16.16 fractions as needed. Assign parses a value into D0 with D2 as scratch, then
 * lets LoadArrayAddress find the destination through D3 and A3 so the result in D0 is left intact,
 * and stores it. Variables are addressed from A0 at twice their MemoryOffset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using M68K_CSharp;
using Scorpion.Entities;

namespace Assets.Scripts.VM.MathOps
{
    /// <summary>
    /// Operands joined by + and -: numbers, variables, name[index], actor fields ("hero.x"), an
    /// actor's frame and animationoffset, and fields of its data blocks ("hero.vardata.w4": b, w, l
    /// or f and the byte offset). Values are widened to longs, 16.16 when fractions are asked for.
    /// </summary>
    public class MathOpExpression
    {
        /// <summary>Offsets and widths of the actor fields scripts can read.</summary>
        static readonly Dictionary<string, (int offset, ExpansionModes mode)> ActorFields = new Dictionary<string, (int, ExpansionModes)>
        {
            // The four fractions take 4 bytes each (offsets 0 to 12); the word fields follow at
            // 2-byte steps from 16.
            ["x"] = (0, ExpansionModes.Fraction), ["y"] = (4, ExpansionModes.Fraction),
            ["xspeed"] = (8, ExpansionModes.Fraction), ["yspeed"] = (12, ExpansionModes.Fraction),
            ["direction"] = (16, ExpansionModes.Word), ["health"] = (18, ExpansionModes.Word),
            ["state"] = (20, ExpansionModes.Word), ["timer"] = (22, ExpansionModes.Word)
        };

        /// <summary>
        /// Keyed by the first letter of a data-block field, so "w4" reads a word at byte offset 4.
        /// </summary>
        static readonly Dictionary<char, ExpansionModes> FieldWidths = new Dictionary<char, ExpansionModes>
        {
            ['b'] = ExpansionModes.Byte, ['w'] = ExpansionModes.Word, ['l'] = ExpansionModes.Long, ['f'] = ExpansionModes.Fraction
        };

        class Operand
        {
            /// <summary>
            /// Serialize ignores this on the first operand; the first operand is always false here
            /// because a leading sign stays inside its token.
            /// </summary>
            public bool Subtract;
            /// <summary>
            /// ParseOperand sets exactly one of Literal and Preload, or throws.
            /// </summary>
            public double? Literal;
            public MathOpExpression_Preload_Base Preload;
        }

        readonly List<Operand> operands = new List<Operand>();

        public static MathOpExpression Parse(string text)
        {
            var expression = new MathOpExpression();
            string token = "";
            bool subtract = false;
            int depth = 0;
            // The appended "+" flushes the last operand through the same branch as every other
            // sign.
            foreach (char c in (text ?? "") + "+")
            {
                // Signs inside brackets stay in the token, so in "a[i-1]+2" the index keeps its
                // "i-1".
                depth += c == '[' ? 1 : c == ']' ? -1 : 0;
                // A sign with nothing before it stays in the token, so "-5" becomes the literal -5
                // rather than an empty operand.
                if ((c == '+' || c == '-') && depth == 0 && token.Trim().Length > 0)
                {
                    expression.operands.Add(ParseOperand(token.Trim().ToLowerInvariant(), subtract));
                    token = "";
                    subtract = c == '-';
                }
                else
                {
                    token += c;
                }
            }
            // Null or blank text ends here, because the lone "+" is only added to the token.
            if (expression.operands.Count == 0)
            {
                throw new SimpleException($"Missing value in '{text}'");
            }
            return expression;
        }

        static Operand ParseOperand(string text, bool subtract)
        {
            var operand = new Operand { Subtract = subtract };
            // The invariant culture makes "1.5" parse the same under any locale.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double literal))
            {
                operand.Literal = literal;
                return operand;
            }

            Match array = Regex.Match(text, @"^(\w+)\[(.+)\]$");
            string name = array.Success ? array.Groups[1].Value : text;
            string index = array.Success ? array.Groups[2].Value.Trim() : "0";
            // A plain variable without brackets also becomes an array read, with index "0".
            if (VM_Variable.TryGet(name).variable != null)
            {
                // The index must be an integer or a known variable; anything else is rejected when
                // parsing, not when code is emitted.
                if (!int.TryParse(index, out _) && VM_Variable.TryGet(index).variable == null)
                {
                    throw new SimpleException($"Unknown variable '{index}' in '{text}'");
                }
                operand.Preload = new MathOpExpression_Preload_Array(name, index);
                return operand;
            }

            string[] parts = text.Split('.');
            int entity = Manager.Instance.ProjectBase.Data.Actors.FindIndex(a => a.ID.TrimToLowerInvariant() == parts[0]);
            // Only "actor.field" is handled here; "hero.vardata.w4" takes the three-part branch,
            // where "vardata" must name a DataTypes value.
            if (entity != -1 && parts.Length == 2)
            {
                if (parts[1] == "frame") { operand.Preload = new MathOpExpression_Preload_Frame(entity, 0); }
                else if (parts[1] == "animationoffset") { operand.Preload = new MathOpExpression_Preload_AnimationOffset(entity, 0); }
                else if (ActorFields.TryGetValue(parts[1], out var field)) { operand.Preload = new MathOpExpression_Preload_Actor(entity, field.offset, field.mode); }
            }
            else if (entity != -1 && parts.Length == 3 && Enum.TryParse(parts[1], true, out MathOpExpression_Preload_Tag.DataTypes dataType)
                && parts[2].Length > 1 && FieldWidths.TryGetValue(parts[2][0], out ExpansionModes mode) && int.TryParse(parts[2].Substring(1), out int offset))
            {
                operand.Preload = new MathOpExpression_Preload_Tag(entity, dataType, offset, mode);
            }

            // Reached for an unknown actor, an unknown field, a malformed data-block field or a
            // wrong number of parts.
            if (operand.Preload == null)
            {
                throw new SimpleException($"Unknown variable '{text}'");
            }
            return operand;
        }

        /// <summary>
        /// True when a literal has a fraction or a value reads as a fraction.
        /// </summary>
        public bool IsFraction => operands.Any(o =>
        {
            // 1.5 counts as a fraction and 2.0 does not.
            if (o.Literal.HasValue) { return o.Literal.Value != Math.Floor(o.Literal.Value); }
            // The code goes into a discarded list; only the reported mode is wanted.
            o.Preload.Serialize(new List<byte>(), DataRegisters.D0, true, out ExpansionModes mode);
            return mode == ExpansionModes.Fraction;
        });

        /// <summary>
        /// Leaves the value in target, using scratch for every operand after the first.
        /// </summary>
        public void Serialize(List<byte> bytes, DataRegisters target, DataRegisters scratch, bool asFraction)
        {
            for (int i = 0; i < operands.Count; i++)
            {
                Operand operand = operands[i];
                // Scratch must differ from target, or each later operand would overwrite the
                // running sum.
                DataRegisters register = i == 0 ? target : scratch;
                if (operand.Literal.HasValue)
                {
                    // With fractions, 1.5 becomes 98304 (0x18000); the cast truncates any finer
                    // part.
                    bytes.AddRange(M68K.MOVEConstant(Sizes.L, (int)(asFraction ? operand.Literal.Value * 65536 : operand.Literal.Value), register));
                }
                else
                {
                    if (!(operand.Preload is MathOpExpression_Preload_Array))
                    {
                        // Narrower reads leave the upper bits as they were; an array element
                        // clears the register itself.
                        bytes.AddRange(M68K.MOVEConstant(Sizes.L, 0, register));
                    }
                    operand.Preload.Serialize(bytes, register, asFraction, out ExpansionModes mode);
                    if (asFraction && mode != ExpansionModes.Fraction)
                    {
                        // The integer becomes the upper word.
                        bytes.AddRange(M68K.SWAP(register));
                        // Clearing the low word zeroes the fraction, so a word value of 3 ends as
                        // 0x00030000.
                        bytes.AddRange(M68K.CLR(Sizes.W, register));
                    }
                    else if (!asFraction && mode == ExpansionModes.Fraction)
                    {
                        // Only the integer part is kept.
                        bytes.AddRange(M68K.SWAP(register));
                        // EXT keeps the sign: -1.5 (0xFFFE8000) swaps to 0x8000FFFE and extends to
                        // 0xFFFFFFFE, which is -2.
                        bytes.AddRange(M68K.EXT(Sizes.L, register));
                    }
                }

                if (i > 0)
                {
                    // Combines scratch into target, passing the operand's sign.
                    bytes.AddRange(M68K.ADD(Sizes.L, scratch, target, operand.Subtract));
                }
            }
        }

        /// <summary>
        /// Code storing value into target, a variable or an element "name[index]".
        /// </summary>
        public static List<byte> Assign(string target, string value)
        {
            Match array = Regex.Match(target.TrimToLowerInvariant() ?? "", @"^(\w+)\[(.+)\]$");
            string name = array.Success ? array.Groups[1].Value : target;
            var (variable, _) = VM_Variable.TryGet(name);
            if (variable == null)
            {
                throw new SimpleException($"Unknown variable '{target}'");
            }
            // Lookup tables live in ROM and strings have no numeric value, so neither can be a
            // target.
            if (variable.IsLookupTable || variable.IsString)
            {
                throw new SimpleException($"'{target}' can't be set");
            }

            var bytes = new List<byte>();
            // The value is computed before the address, because LoadArrayAddress only uses D3 and
            // A3 and leaves D0 intact.
            Parse(value).Serialize(bytes, DataRegisters.D0, DataRegisters.D2, variable.ExpansionMode == ExpansionModes.Fraction);
            AddressRegisters register = AddressRegisters.A0;
            int offset = variable.MemoryOffset * 2;
            LoadArrayAddress(bytes, variable, array.Success ? array.Groups[2].Value.Trim() : "0", ref register, ref offset);
            // The store uses the variable's own size, so a wider result is cut to its width.
            bytes.AddRange(M68K.MOVE(variable.M68KSize, DataRegisters.D0, register, offset));
            return bytes;
        }

        /// <summary>
        /// Points register and offset at element arrayIndex, a number or a variable; a variable
        /// index goes through D3 into A3.
        /// </summary>
        public static void LoadArrayAddress(List<byte> bytes, VM_Variable variable, string arrayIndex, ref AddressRegisters register, ref int offset)
        {
            if (int.TryParse(arrayIndex, out int index))
            {
                // No code is emitted for a constant index: index 3 with stride 4 just adds 12 to
                // the offset.
                offset += index * variable.Stride;
                return;
            }

            var (indexVariable, _) = VM_Variable.TryGet(arrayIndex);
            if (indexVariable == null || indexVariable.IsLookupTable)
            {
                throw new SimpleException($"Unknown variable '{arrayIndex}' as index of '{variable.Declaration.Name}'");
            }
            // D3 is cleared first so a narrower read leaves its upper bits zero for MULU.
            bytes.AddRange(M68K.MOVEConstant(Sizes.L, 0, DataRegisters.D3));
            // A fraction index reads only its upper word, which is its integer part on the
            // big-endian 68000.
            bytes.AddRange(M68K.MOVE(indexVariable.ExpansionMode == ExpansionModes.Fraction ? Sizes.W : indexVariable.M68KSize, AddressRegisters.A0, indexVariable.MemoryOffset * 2, DataRegisters.D3));
            bytes.AddRange(M68K.MULU(variable.Stride, DataRegisters.D3));
            // A3 takes the element 0 address, and the scaled index is then added to it.
            bytes.AddRange(M68K.LEA(register, offset, AddressRegisters.A3));
            bytes.AddRange(M68K.ADDA(DataRegisters.D3, AddressRegisters.A3));
            // From here on the caller addresses through A3 with offset 0, and D3 and A3 are
            // overwritten.
            register = AddressRegisters.A3;
            offset = 0;
        }
    }
}
