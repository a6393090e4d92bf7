using System.Linq;
using Assets.Scripts.Compiler;
using Xunit;
using static TestScene;

public class ScriptTests
{
    const string Variables = "\"Variables\": [ { \"Name\": \"score\" }, { \"Name\": \"lives\", \"Type\": \"byte\" }, { \"Name\": \"speed\", \"Type\": \"fraction\" }, "
        + "{ \"Name\": \"name\", \"Type\": \"string\", \"Length\": 5 }, { \"Name\": \"list\", \"Type\": \"long\", \"ArrayLength\": 3 }, "
        + "{ \"Name\": \"table\", \"Values\": [ \"7\", \"9\" ] } ], \"Actors\": [ { \"ID\": \"a\" }, { \"ID\": \"hero\" } ], ";

    static string Compile(params string[] lines) => Hex(Bank(Build(Variables + Code(new[] { "#main" }.Concat(lines).ToArray())), "CO"));

    [Fact]
    public void GotoIsANearBranchOrARelocatedFarJump()
    {
        string nops = string.Join(" ", Enumerable.Repeat("4E 71", 0x4000));
        Compiler_NeoGeo compiler = Build(Code("#main", "label|name=top", "goto|label=top", "gosub|label=sub", "goto|label=far", "rawbytes|bytes=" + nops, "label|name=far", "#sub", "label|name=sub", "return"));

        // bra.w top; nop | lea 6(pc),a0; jmp 4(a2) | jmp $801c | jmp $801a
        Assert.StartsWith("6000FFFE4E71" + "41FA00064EEA0004" + "4EF90000801C" + "4EF90000801A", Hex(Bank(compiler, "CO")));
        Assert.Equal(new[] { 0x10, 0x16 }, compiler.Redirects);

        byte[] rom = System.IO.File.ReadAllBytes(SaveData.ProjectOutputPath + "scorpion.p1");
        int code = compiler.Cartridge.Banks.First(b => b.Name == "CO").Address;
        // The cartridge image is word-swapped.
        int operand = code + 0x10;
        Assert.Equal(code + 0x801C, (rom[operand + 1] << 24) | (rom[operand] << 16) | (rom[operand + 3] << 8) | rom[operand + 2]);
    }

    // Each expected program below was read back with m68k-linux-gnu-objdump.
    [Fact]
    public void IfElseAndWhileBranchToTheirEnds()
    {
        string code = Compile("if|?lives == 0 Or|?score > 3", "set|variable=score|value=1", "else", "set|variable=score|value=2", "endif",
            "while|?score < 5", "set|variable=score|value=score + 1", "endwhile");
        Assert.Equal(
            // 0: lives == 0 branches to the true side (0x2c), score <= 3 to the else side (0x3c)
            "203C0000000010280002223C00000000B08167000018" + "203C0000000030280000223C00000003B0816F000012"
            // 0x2c: score = 1; bra.w 0x46 (endif); nop | 0x3c: score = 2
            + "203C0000000131400000" + "6000000E4E71" + "203C0000000231400000"
            // 0x46: while score < 5, else to 0x78 | score = score + 1 | bra.w 0x46; nop | 0x78: rts
            + "203C0000000030280000223C00000005B0816C00001E" + "203C0000000030280000243C00000001D08231400000" + "6000FFD24E71" + "4E75",
            code);
    }

    [Fact]
    public void ForForeachAndReturn()
    {
        string code = Compile("for|variable=score|from=1|to=3", "next", "foreach", "endforeach", "return");
        Assert.Equal(
            // score = 1 | 0x0a: score <= 3, else to 0x3c | score = score + 1 | bra.w 0x0a; nop
            "203C0000000131400000" + "203C0000000030280000223C00000003B0816E00001E" + "203C0000000030280000243C00000001D08231400000" + "6000FFD24E71"
            // 0x3c: lea 6(pc),a0; jmp 8(a2) | the loop's end, 0x4e | bra.w 0x3c; nop
            + "41FA00064EEA0008" + "0000004E" + "6000FFF24E71"
            // 0x4e: return to the address popped from the script stack, else rts
            + "2029002CB0A900306E0000044E7559A9002C2669002C26534ED3" + "4E75",
            code);
    }

    [Fact]
    public void DialogueHoldsTagsPropertiesAndVariableSlots()
    {
        Project(Variables + Code("#main", "say|text=<row2>{Title}{score}{ghost}!|padding=4"));
        Properties.PropertyPlatforms["neogeo"].Properties["title"] = "ab";
        string code = Hex(Bank(new Compiler_NeoGeo(false, false), "CO"));

        // core Say | category 6, one override: char 8, variable 0, a word | row 2, "ab!" and one space of padding
        Assert.Equal("41FA00064EEA000C" + "0006" + "0001" + "000800000002" + "018080808082" + "616221" + "20" + "00" + "00" + "4E75", code);
    }

    [Fact]
    public void RawCommandsAndSetWithEveryOperand()
    {
        string code = Compile("rawstring|text=abc", "rawbytes|bytes=4E 71",
            "set|variable=list[score]|value=table[1] + hero.x - 2",
            "set|variable=speed|value=lives + 0.5",
            "set|variable=score|value=hero.frame + hero.animationoffset + hero.controldata.w6 + speed");
        Assert.Equal("61626300" + "4E71"
            // table[1] through the lookup tables' pointer at 36(a1) | hero.x, a fraction read as a word | - 2
            + "203C0000000026690024302B0002" + "243C0000000026690004342B0000D082" + "243C000000029082"
            // into list[score]: d3 = score * 4, a3 = list + d3
            + "263C0000000036280000C6FC000447E8000ED7C327400000"
            // lives as 16.16 (swap; clr.w) | + 0.5 | into speed
            + "203C000000001028000248404240" + "243C00008000D082" + "21400004"
            // hero.frame | hero.animationoffset | the word at 6 of its control data | speed's integer part | into score
            + "203C0000000026690004202B0050266B004890AB0000E888" + "243C0000000026690004242B004894A90028E88AD082"
            + "243C0000000026690004266B006E342B0006D082" + "243C0000000034280004D082" + "31400000" + "4E75",
            code);
    }

    [Fact]
    public void UnknownLabelsAndVariablesAreNamed()
    {
        Assert.Contains("nowhere", Assert.Throws<SimpleException>(() => Build(Code("#main", "goto|label=nowhere"))).Message);
        Assert.Contains("ghost", Assert.Throws<SimpleException>(() => Build(Variables + Code("#main", "set|variable=score|value=ghost + 1"))).Message);
        Assert.Contains("line 2", Assert.Throws<SimpleException>(() => Build(Code("#main", "label|name=x", "endif"))).Message);
    }
}
