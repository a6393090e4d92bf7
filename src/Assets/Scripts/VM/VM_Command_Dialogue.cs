/*
 * Turns a dialogue string into an encoded text command. The constructor walks the text once,
 * turning newlines and <br> into 0x0A, numeric tags into an opcode byte plus an encoded number,
 * known {properties} into their text, unknown {names} into variable overrides and everything else
 * into ASCII bytes, then pads with spaces, terminates and aligns. GetBytes later writes an
 * optional category word, the override records and the character bytes, so variables are looked up
 * only at serialization.
 */
using M68K_CSharp;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Assets.Scripts.VM
{
    /// <summary>
    /// Marks where a variable's value is to be printed: CharOffset is the count of character bytes
    /// written before the {name} was met.
    /// </summary>
    public class VM_Command_Dialogue_VariableOverride
    {
        public string VariableName;
        public int CharOffset;
        public int NumberOfChars;
    }

    public class VM_Command_Dialogue : VM_Command
    {
        public int CategoryId;
        /// <summary>
        /// Built entirely in the constructor; it ends with a zero byte and always has an even
        /// length.
        /// </summary>
        public List<byte> CharacterArray = new List<byte>();
        public List<VM_Command_Dialogue_VariableOverride> VariableOverrides = new List<VM_Command_Dialogue_VariableOverride>();

        public VM_Command_Dialogue(string codeblockId, int line, int categoryId, string dialogue, int padding, DebugDatabase DebugInfo)
        {
            // Only the listed categories add a debug line; -1 also skips the category word in
            // GetBytes.
            switch (categoryId)
            {
                case -1:
                    DebugInfo.AddLine(codeblockId, line, Compiler.Compiler_Base.Instance.VM_Offset,
                        $"Replace string '{dialogue}'");
                    break;
                case 6:
                    DebugInfo.AddLine(codeblockId, line, Compiler.Compiler_Base.Instance.VM_Offset,
                        $"Say '{dialogue}'");
                    break;
                case 1:
                    DebugInfo.AddLine(codeblockId, line, Compiler.Compiler_Base.Instance.VM_Offset,
                        $"Print '{dialogue}' to top panel");
                    break;
                case 0:
                    DebugInfo.AddLine(codeblockId, line, Compiler.Compiler_Base.Instance.VM_Offset,
                        $"Print '{dialogue}' to middle panel");
                    break;
                case 2:
                    DebugInfo.AddLine(codeblockId, line, Compiler.Compiler_Base.Instance.VM_Offset,
                        $"Print '{dialogue}' to bottom panel");
                    break;
                case 9:
                    DebugInfo.AddLine(codeblockId, line, Compiler.Compiler_Base.Instance.VM_Offset,
                        $"Print '{dialogue}' to parallax");
                    break;
                case 3:
                    DebugInfo.AddLine(codeblockId, line, Compiler.Compiler_Base.Instance.VM_Offset,
                        $"Print '{dialogue}' to talkpad panel");
                    break;
                case 4:
                    DebugInfo.AddLine(codeblockId, line, Compiler.Compiler_Base.Instance.VM_Offset,
                        $"Print '{dialogue}' on quit");
                    break;
                case 5:
                    DebugInfo.AddLine(codeblockId, line, Compiler.Compiler_Base.Instance.VM_Offset,
                        $"Print '{dialogue}' on execute");
                    break;
            }

            CategoryId = categoryId;

            // Each pass consumes one unit from the front of dialogue (a newline, a tag, a brace
            // name or a single character) and writes its bytes.
            while (dialogue.Length > 0)
            {
                // Tags are matched on a lowercased copy so <BR> and <Row3> both work, while
                // substrings are still cut from the original text.
                string commandTest = dialogue.ToLowerInvariant();

                if(commandTest.StartsWith(Environment.NewLine))
                {
                    dialogue = dialogue.Substring(Environment.NewLine.Length);

                    CharacterArray.Add(0x0A);

                    continue;
                }

                // The '>' may come anywhere later in the text; a '<' that starts none of the tags
                // below and whose first '>' follows a non-digit falls through and is written as a
                // plain character.
                if (commandTest.StartsWith("<") && commandTest.Contains(">"))
                {
                    if (commandTest.StartsWith("<br>"))
                    {
                        dialogue = dialogue.Substring(4);
                        CharacterArray.Add(0x0A);
                        continue;
                    }

                    // Each numeric tag needs a digit right before the first '>'; the text between
                    // the tag name and '>' is then parsed, so <row12> writes the ROW opcode and
                    // 12.
                    if (commandTest.StartsWith("<row") && char.IsNumber(commandTest[commandTest.IndexOf(">") - 1]))
                    {
                        dialogue = NumberCommand(dialogue, "<row", (byte)CoreOpcodes.ROW);
                        continue;
                    }

                    if (commandTest.StartsWith("<col") && char.IsNumber(commandTest[commandTest.IndexOf(">") - 1]))
                    {
                        dialogue = NumberCommand(dialogue, "<col", (byte)CoreOpcodes.COLUMN);
                        continue;
                    }

                    if (commandTest.StartsWith("<x") && char.IsNumber(commandTest[commandTest.IndexOf(">") - 1]))
                    {
                        dialogue = NumberCommand(dialogue, "<x", (byte)CoreOpcodes.X);
                        continue;
                    }

                    if (commandTest.StartsWith("<y") && char.IsNumber(commandTest[commandTest.IndexOf(">") - 1]))
                    {
                        dialogue = NumberCommand(dialogue, "<y", (byte)CoreOpcodes.Y);
                        continue;
                    }

                    if (commandTest.StartsWith("<pl") && char.IsNumber(commandTest[commandTest.IndexOf(">") - 1]))
                    {
                        dialogue = NumberCommand(dialogue, "<pl", (byte)CoreOpcodes.PALLETE_LEFT);
                        continue;
                    }

                    if (commandTest.StartsWith("<pr") && char.IsNumber(commandTest[commandTest.IndexOf(">") - 1]))
                    {
                        dialogue = NumberCommand(dialogue, "<pr", (byte)CoreOpcodes.PALLETE_RIGHT);
                        continue;
                    }

                    // Any other tag ending in a digit is PERCENTAGE, with everything after '<' as
                    // the number: <75> writes PERCENTAGE and 75.
                    var endOpenTag = commandTest.IndexOf(">");

                    if (char.IsNumber(commandTest[endOpenTag - 1]))
                    {
                        dialogue = NumberCommand(dialogue, "<", (byte)CoreOpcodes.PERCENTAGE);
                        continue;
                    }
                }

                if (commandTest.StartsWith("{") && commandTest.Contains("}"))
                {
                    var endTag = commandTest.IndexOf("}");
                    // The property lookup uses the original case; the variable slot name is
                    // lowercased. A missing property gives null, so the name becomes a slot.
                    var property = Properties.Get(dialogue.Substring(1, endTag - 1), null);

                    // An unresolved name reserves no bytes in CharacterArray; it only records the
                    // current position for an override.
                    if (property == null) // Does variable exist?
                    {
                        dialogue = AppendVariable(dialogue);
                    }
                    else
                    {
                        dialogue = dialogue.Substring(endTag + 1);
                        CharacterArray.AddRange(Encoding.ASCII.GetBytes(property));
                        // Property text counts against padding by its full length, as single
                        // characters do one by one; tags and variable overrides don't reduce it.
                        padding -= property.Length;
                    }
                    continue;
                }

                // Encoding.ASCII writes '?' for any non-ASCII character.
                var singleChar = dialogue.Substring(0, 1);

                byte c = Encoding.ASCII.GetBytes(singleChar)[0];

                CharacterArray.Add(c);
                dialogue = dialogue.Substring(1);
                padding--;
            }

            byte space = Encoding.ASCII.GetBytes(" ")[0];

            // Padding left after the text becomes trailing spaces, and zero or negative adds none:
            // padding 10 with "Hi" adds 8 spaces.
            for (; padding > 0; padding--)
            {
                CharacterArray.Add(space);
            }

            CharacterArray.Add(0x00);

            // The terminator comes first, then one more zero if needed for even length: "Hi" gives
            // H, i, 0, 0.
            if (CharacterArray.Count % 2 != 0)
            {
                CharacterArray.Add(0x00);
            }

            // Registered only once its bytes are fully built.
            Compiler.Compiler_Base.Instance.VM_Commands.Add(this);
        }

        /// <summary>
        /// Writes the opcode byte, then the number encoded by AddStringEncodedLong, and returns the
        /// text after the first '&gt;'. The number is the text between openTag and that '&gt;';
        /// int.Parse throws when it isn't an integer, as with &lt;x1a2&gt;.
        /// </summary>
        private string NumberCommand(string dialogue, string openTag, byte code)
        {
            var endOpenTag = dialogue.IndexOf(">");

            var numberAsString = dialogue.Substring(openTag.Length, endOpenTag - openTag.Length);
            CharacterArray.Add(code);

            var number = int.Parse(numberAsString);

            Functions_ByteSerialization.AddStringEncodedLong(CharacterArray, number);

            return dialogue.Substring(endOpenTag + 1);
        }

        /// <summary>
        /// Records an override named by the lowercased text between '{' and the first '}',
        /// positioned at the current end of CharacterArray, and returns the text after that '}'.
        /// </summary>
        private string AppendVariable(string dialogue)
        {
            var overrideData = new VM_Command_Dialogue_VariableOverride
            {
                VariableName = dialogue.ToLowerInvariant().Substring(1, dialogue.IndexOf("}") - 1),
                CharOffset = CharacterArray.Count,
                NumberOfChars = 4 // For lenient compatibility I'm throwing this to 4.
            };

            VariableOverrides.Add(overrideData);

            return dialogue.Substring(dialogue.IndexOf("}") + 1);
        }

        /// <summary>
        /// Computed by serializing into a scratch list, so it always matches GetBytes.
        /// </summary>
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
            // Replace-string commands (CategoryId -1) carry no category word.
            if (CategoryId >= 0)
            {
                Functions_ByteSerialization.AddWord(output, CategoryId);
            }

            // Overrides whose variable is not found write no record, so only the others are
            // counted.
            Functions_ByteSerialization.AddWord(output, VariableOverrides.Count(v => VM_Variable.TryGet(v.VariableName).variable != null));

            // Each found variable's record holds its CharOffset and MemoryOffset plus a print
            // type.
            foreach (var variableOverride in VariableOverrides)
            {
                var (variable, data) = VM_Variable.TryGet(variableOverride.VariableName);
                if (variable != null)
                {
                    var blitz = new BlitzTool.VariableOverride
                    {
                        CharOffset = variableOverride.CharOffset,
                        VariableOffset = variable.MemoryOffset
                    };

                    // IsString is tested first, so a string variable prints as String whatever its
                    // expansion mode; any mode other than the four listed throws.
                    if (variable.IsString)
                    {
                        blitz.OverrideType = BlitzTool.BlitzTool.PrintValueType.String;
                    }
                    else if (variable.ExpansionMode == ExpansionModes.Byte)
                    {
                        blitz.OverrideType = BlitzTool.BlitzTool.PrintValueType.Byte;
                    }
                    else if (variable.ExpansionMode == ExpansionModes.Word)
                    {
                        blitz.OverrideType = BlitzTool.BlitzTool.PrintValueType.Word;
                    }
                    else if (variable.ExpansionMode == ExpansionModes.Long)
                    {
                        blitz.OverrideType = BlitzTool.BlitzTool.PrintValueType.Long;
                    }
                    else if (variable.ExpansionMode == ExpansionModes.Fraction)
                    {
                        blitz.OverrideType = BlitzTool.BlitzTool.PrintValueType.Fraction;
                    }
                    else
                    {
                        throw new SimpleException("Unsupported print variable type");
                    }

                    output.AddRange(blitz.GetBytes(6));
                }
            }

            // Character bytes come last, after all override records.
            output.AddRange(CharacterArray);
        }
    }
}
