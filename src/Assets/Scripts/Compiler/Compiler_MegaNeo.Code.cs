/*
 * Turns the project's variable declarations and codeblocks into the script bytecode for the "CO"
 * bank. PrecompileCode fills Variables, VariableWords and LookupTableBytes, which AddProjectHeader
 * later reads. CompileCode then walks each codeblock's commands, and VM_Offset serves as the
 * running address for labels, debug lines and jump destinations. Block commands keep an
 * IfStackEntry on VM_IfStack and patch their forward destinations when the block closes. Finally
 * the commands are serialized in VM_Commands order, and the positions of their address longs are
 * gathered into Redirects for PatchRedirects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Entities;
using Assets.Scripts.Entities.Project;
using Assets.Scripts.VM;
using Assets.Scripts.VM.MathOps;
using Scorpion.Data;
using Scorpion.Entities;

namespace Assets.Scripts.Compiler
{
    public abstract partial class Compiler_MegaNeo
    {
        internal const string CodeBankName = "CO";

        /// <summary>Offsets in the code bank of the longs that hold code addresses.</summary>
        internal List<int> Redirects = new List<int>();
        /// <summary>
        /// Each codeblock's start offset in the code bank, in Project.Codeblocks order;
        /// AddProjectHeader writes them after the count.
        /// </summary>
        internal List<int> CodeblockOffsets = new List<int>();
        /// <summary>
        /// Contents of the "LT" bank; a lookup-table variable's MemoryOffset is a word index into
        /// it, and every stride is even, so the count stays word aligned.
        /// </summary>
        internal List<byte> LookupTableBytes = new List<byte>();
        /// <summary>The size of the variables' RAM, in words.</summary>
        internal int VariableWords;

        /// <summary>
        /// Panel names that print accepts, with the number passed to the dialogue command; say uses
        /// 6 and replacestring uses -1 directly.
        /// </summary>
        static readonly Dictionary<string, int> PrintPanels = new Dictionary<string, int>
        {
            ["middle"] = 0, ["top"] = 1, ["bottom"] = 2, ["talkpad"] = 3, ["quit"] = 4, ["execute"] = 5, ["parallax"] = 9
        };

        /// <summary>
        /// Allocates the project's variables: RAM words from A0, or lookup-table values in ROM.
        /// </summary>
        internal void PrecompileCode(Compilers compiler)
        {
            foreach (ProjectVariable declaration in Project.Variables)
            {
                // Names are trimmed and lowercased, so "Score" and " score" collide in the
                // duplicate check.
                string name = declaration.Name.TrimToLowerInvariant();
                if (Variables.ContainsKey(name))
                {
                    throw new SimpleException($"The variable '{declaration.Name}' is declared twice");
                }
                string type = declaration.Type.TrimToLowerInvariant();
                // A string takes the Byte mode, with IsString telling it apart; any other type
                // must name an ExpansionModes member, case ignored.
                if (!Enum.TryParse(type == "string" ? "byte" : type, true, out ExpansionModes mode))
                {
                    throw new SimpleException($"The variable '{declaration.Name}' has an unknown type '{declaration.Type}'");
                }
                // Stride example: a string of length 5 needs 6 bytes, (5 + 2) / 2 * 2 = 6; length
                // 6 needs 7, rounded up to 8; a long takes 4, anything else 2.
                var variable = new VM_Variable
                {
                    Declaration = declaration,
                    IsString = type == "string",
                    IsLookupTable = declaration.Values != null && declaration.Values.Count > 0,
                    ExpansionMode = mode
                };
                // Every element starts on a word; a string holds its characters and a 0.
                variable.Stride = variable.IsString ? (declaration.Length + 2) / 2 * 2 : variable.M68KSize == M68K_CSharp.Sizes.L ? 4 : 2;

                // A variable with values lives in ROM, one element per value; its ArrayLength is
                // not used.
                if (variable.IsLookupTable)
                {
                    // Offset is in words: after a table of three longs (12 bytes), the next table
                    // starts at word 6.
                    variable.MemoryOffset = LookupTableBytes.Count / 2;
                    declaration.Values.ForEach(value => LookupTableBytes.AddRange(LookupValue(variable, value)));
                }
                else
                {
                    // RAM variables are packed back to back from word 0; ten longs take 2 * 10 =
                    // 20 words, and an ArrayLength of 0 or less still reserves one element.
                    variable.MemoryOffset = VariableWords;
                    VariableWords += variable.Stride / 2 * Math.Max(1, declaration.ArrayLength);
                }
                Variables[name] = variable;
            }
        }

        static byte[] LookupValue(VM_Variable variable, string value)
        {
            var bytes = new byte[variable.Stride];
            if (variable.IsString)
            {
                // At most Stride - 1 characters are copied, so the last byte stays 0 as the
                // terminator; longer text is cut off.
                System.Text.Encoding.ASCII.GetBytes(value).Take(variable.Stride - 1).ToArray().CopyTo(bytes, 0);
                return bytes;
            }
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                throw new SimpleException($"'{value}' is not a number, in the lookup table '{variable.Declaration.Name}'");
            }
            // A Fraction is stored as 16.16 fixed point: 1.5 becomes 98304, 0x00018000; the cast
            // truncates toward zero.
            int v = (int)(variable.ExpansionMode == ExpansionModes.Fraction ? number * 65536 : number);
            // A byte stands in the first byte of its word, as MOVE.B reads it.
            int width = variable.ExpansionMode == ExpansionModes.Byte ? 1 : bytes.Length;
            // Writes the low width bytes of v, most significant first: a word 300 gives 01 2C,
            // while a byte 300 keeps only 2C in bytes[0] and leaves bytes[1] at 0.
            for (int i = 0; i < width; i++)
            {
                bytes[i] = (byte)(v >> (8 * (width - 1 - i)));
            }
            return bytes;
        }

        /// <summary>
        /// Compiles every codeblock into the code bank, a marker before each line and a return
        /// at the end of each block.
        /// </summary>
        internal void CompileCode(CrunchMode crunchMode)
        {
            foreach (Codeblock codeblock in Project.Codeblocks)
            {
                // A block starts at the running offset before its first command, so blocks sit
                // back to back in the code bank.
                CodeblockOffsets.Add(VM_Offset);
                for (int i = 0; i < codeblock.Commands.Count; i++)
                {
                    new VM_Command_Marker(codeblock.Name, i + 1);
                    CompileCommand(codeblock.Name, i + 1, codeblock.Commands[i]);
                }
                // Block statements cannot span codeblocks; an open one at a block's end stops the
                // build, naming the innermost.
                if (VM_IfStack.Count > 0)
                {
                    throw new SimpleException($"The {VM_IfStack.Last().Type} in codeblock {codeblock.Name} has no end");
                }
                Emit(new VM_Command_Return(false));
            }

            var bytes = new List<byte>();
            // The bytes are laid out in VM_Commands order, and the offsets recorded through Emit
            // assume that same order and those same lengths.
            foreach (VM_Command command in VM_Commands)
            {
                command.Serialize(bytes);
                command.AddRedirects(Redirects);
            }
            Cartridge.AddBank(CodeBankName, 0, bytes.ToArray(), crunchMode, "Code");
        }

        /// <summary>
        /// Only advances VM_Offset by the command's length; it does not add the command to
        /// VM_Commands.
        /// </summary>
        void Emit(VM_Command command)
        {
            VM_Offset += command.Length;
        }

        IfStackEntry Push(string type)
        {
            var entry = new IfStackEntry { Type = type };
            VM_IfStack.Add(entry);
            return entry;
        }

        /// <summary>
        /// Blocks must nest: the innermost open block has to be of the given type, so if, while,
        /// endif fails with "endif without if".
        /// </summary>
        IfStackEntry Peek(string type, string command)
        {
            if (VM_IfStack.Count == 0 || VM_IfStack.Last().Type != type)
            {
                throw new SimpleException($"{command} without {type}");
            }
            return VM_IfStack.Last();
        }

        IfStackEntry Pop(string type, string command)
        {
            IfStackEntry entry = Peek(type, command);
            VM_IfStack.Remove(entry);
            return entry;
        }

        void CompileCommand(string block, int line, CodeblockCommand command)
        {
            string type = command.Type.TrimToLowerInvariant();
            string Parameter(string name) => command.GetParameter(name);
            // Records a debug line at the current VM_Offset, so it is called before the command it
            // describes is emitted.
            DebugDatabaseLineData Line() => DebugInfo.AddLine(block, line, VM_Offset, type);
            try
            {
                switch (type)
                {
                    case "label":
                        string label = Parameter("name").TrimToLowerInvariant();
                        if (Labels.ContainsKey(label)) { throw new SimpleException($"The label '{label}' is used twice"); }
                        // A label marks the offset of whatever is emitted next and emits nothing
                        // itself; Labels is shared by all codeblocks, so a name can be defined
                        // only once in the whole project.
                        Labels[label] = VM_Offset;
                        break;
                    case "goto":
                        Emit(new VM_Command_Divert(Parameter("label"), Line(), false));
                        break;
                    case "gosub":
                        Emit(new VM_Command_Core(block, line, CoreTypes.Gosub, DebugInfo));
                        Emit(new VM_Command_Divert(Parameter("label"), Line(), true));
                        break;
                    case "if":
                        Emit(new VM_Command_If(Push("if"), command.FilteredConditions(), VM_Command_If.ConditionTypes.If, Line()));
                        break;
                    case "else":
                        IfStackEntry ifEntry = Peek("if", type);
                        if (ifEntry.ElseDivert != null) { throw new SimpleException("Second else of one if"); }
                        // The divert that ends the then-branch starts with destination 0; endif
                        // patches it to jump past the else branch.
                        ifEntry.ElseDivert = new VM_Command_Divert(null, Line(), false, 0);
                        Emit(ifEntry.ElseDivert);
                        // A false condition now lands after that divert, at the first command of
                        // the else branch.
                        ifEntry.LastIf.DestinationIfFalse = VM_Offset;
                        break;
                    case "endif":
                        IfStackEntry endIf = Pop("if", type);
                        if (endIf.ElseDivert != null)
                        {
                            endIf.ElseDivert.DestinationAddress = VM_Offset;
                            endIf.ElseDivert.ResetDebugLine();
                        }
                        else
                        {
                            // Without an else, a false condition skips to the offset after the
                            // block; endif emits nothing.
                            endIf.LastIf.DestinationIfFalse = VM_Offset;
                        }
                        break;
                    case "while":
                        var loop = new VM_Command_If(Push("while"), command.FilteredConditions(), VM_Command_If.ConditionTypes.While, Line());
                        // The loop returns to its own condition, so endwhile's divert re-tests it
                        // on each pass.
                        loop.WhileReturn = loop.StartOfCondition;
                        Emit(loop);
                        break;
                    case "endwhile":
                        VM_Command_If whileIf = Pop("while", type).LastIf;
                        Emit(new VM_Command_Divert(null, Line(), false, whileIf.WhileReturn));
                        // The exit lands after the backward divert, so a false test leaves the
                        // loop.
                        whileIf.DestinationIfFalse = VM_Offset;
                        break;
                    case "for":
                        string variable = Parameter("variable"), step = command.GetParameter("step", "1");
                        // The start value is assigned once, before the condition that next jumps
                        // back to.
                        Emit(new VM_Command_RawBytes(MathOpExpression.Assign(variable, Parameter("from"))));
                        var forIf = new VM_Command_If(variable, step, Parameter("to"));
                        // The entry on top of the stack is retyped to for, so next's Pop("for")
                        // finds it.
                        VM_IfStack.Last().Type = "for";
                        // The comparison comes from the step's text alone: step "-2" from 10 to 1
                        // tests i >= 1, while step "1" tests i <= to.
                        string comparison = step.Trim().StartsWith("-") ? ">=" : "<=";
                        forIf.CompareOps.Add(CompareOp.Parse(variable, comparison, forIf.To,
                            new CodeblockCommandCondition { LeftSide = variable, Comparison = comparison, RightSide = forIf.To }));
                        forIf.DebugLine = Line();
                        forIf.DebugLine.Description = $"For {variable} {comparison} {forIf.To} step {step}";
                        forIf.DestinationIfTrue = forIf.StartOfCondition + forIf.Length;
                        VM_Commands.Add(forIf);
                        Emit(forIf);
                        break;
                    case "next":
                        VM_Command_If next = Pop("for", type).LastIf;
                        // Appends the step's text, so step -2 assigns "i + -2" before jumping back
                        // to the test.
                        Emit(new VM_Command_RawBytes(MathOpExpression.Assign(next.Variable, $"{next.Variable} + {next.Step}")));
                        Emit(new VM_Command_Divert(null, Line(), false, next.StartOfCondition));
                        next.DestinationIfFalse = VM_Offset;
                        break;
                    case "foreach":
                        IfStackEntry each = Push("foreach");
                        // Start is taken before the Foreach core command, so endforeach's divert
                        // runs that command again on each pass.
                        each.Start = VM_Offset;
                        Emit(new VM_Command_Core(block, line, CoreTypes.Foreach, DebugInfo));
                        each.Foreach = new VM_Command_Foreach();
                        break;
                    case "endforeach":
                        IfStackEntry endEach = Pop("foreach", type);
                        Emit(new VM_Command_Divert(null, Line(), false, endEach.Start));
                        endEach.Foreach.Destination = VM_Offset;
                        break;
                    case "return":
                        Line().Description = "Return";
                        Emit(new VM_Command_Return(true));
                        break;
                    case "say":
                        Emit(new VM_Command_Core(block, line, CoreTypes.Say, DebugInfo));
                        Emit(new VM_Command_Dialogue(block, line, 6, Parameter("text"), Padding(command), DebugInfo));
                        break;
                    case "print":
                        // An unknown panel name stops the build, showing the name as it was
                        // written.
                        if (!PrintPanels.TryGetValue(Parameter("panel").TrimToLowerInvariant(), out int panel))
                        {
                            throw new SimpleException($"Unknown panel '{Parameter("panel")}'");
                        }
                        Emit(new VM_Command_Core(block, line, CoreTypes.Print, DebugInfo));
                        Emit(new VM_Command_Dialogue(block, line, panel, Parameter("text"), Padding(command), DebugInfo));
                        break;
                    case "replacestring":
                        var (target, _) = VM_Variable.TryGet(Parameter("variable"));
                        // Only a declared string variable qualifies; its MemoryOffset follows the
                        // core command as a word.
                        if (target == null || !target.IsString) { throw new SimpleException($"Unknown string variable '{Parameter("variable")}'"); }
                        Emit(new VM_Command_Core(block, line, CoreTypes.ReplaceString, DebugInfo));
                        var offset = new List<byte>();
                        Functions_ByteSerialization.AddWord(offset, target.MemoryOffset);
                        Emit(new VM_Command_RawBytes(offset));
                        Emit(new VM_Command_Dialogue(block, line, -1, Parameter("text"), Padding(command), DebugInfo));
                        break;
                    case "rawstring":
                        Emit(new VM_Command_RawString(block, line, Parameter("text"), DebugInfo));
                        break;
                    case "rawbytes":
                        // Bytes are hex, split on spaces or commas, with an optional 0x or $
                        // prefix: "0x4E, $75 71" gives 4E 75 71; bad hex ends up as the bad-number
                        // error.
                        Emit(new VM_Command_RawBytes(Parameter("bytes").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(b => Convert.ToByte(b.Replace("0x", "").Replace("$", ""), 16)).ToList()));
                        break;
                    case "set":
                        Line().Description = $"Set {Parameter("variable")} = {Parameter("value")}";
                        Emit(new VM_Command_RawBytes(MathOpExpression.Assign(Parameter("variable"), Parameter("value"))));
                        break;
                    default:
                        throw new SimpleException($"Unknown command '{command.Type}'");
                }
            }
            catch (SimpleException e)
            {
                // Re-raised with the codeblock name and its 1-based line, so the user can find the
                // command.
                throw new SimpleException($"Codeblock {block} line {line}: {e.Message}");
            }
            catch (FormatException)
            {
                throw new SimpleException($"Codeblock {block} line {line}: bad number in {command.Type}");
            }
        }

        /// <summary>
        /// A missing or non-integer padding gives 0.
        /// </summary>
        static int Padding(CodeblockCommand command)
        {
            return int.TryParse(command.GetParameter("padding", "0"), out int padding) ? padding : 0;
        }
    }
}
