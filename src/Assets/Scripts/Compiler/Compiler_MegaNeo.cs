using System;
using System.Collections.Generic;
using Assets.Scripts.Export;
using Scorpion.Data;

namespace Assets.Scripts.Compiler
{
    /// <summary>
    /// The parts of a 68000 build: the program image, its banks and the project's data.
    /// </summary>
    public abstract class Compiler_MegaNeo : Compiler_Base
    {
        public Cartridge Cartridge = new Cartridge();
        public BigGustave.Png ErrorFont;
        public BigGustave.Png ProjectPalette;
        public List<byte> SoundBytes = new List<byte>();
        public List<GameSound> Sound = new List<GameSound>();

        /// <summary>How many bytes one entry of a table of bank addresses takes.</summary>
        internal abstract int NameTableLookupSizeBytes { get; }

        protected Compiler_MegaNeo(bool debugMode) : base(debugMode)
        {
        }

        /// <summary>Writes a big-endian word at the offset.</summary>
        internal void PatchRom_W(List<byte> rom, short value, int offset)
        {
            rom[offset] = (byte)(value >> 8);
            rom[offset + 1] = (byte)value;
        }

        /// <summary>Writes a big-endian long at the offset.</summary>
        internal void PatchRom_L(List<byte> rom, int value, int offset)
        {
            PatchRom_W(rom, (short)(value >> 16), offset);
            PatchRom_W(rom, (short)value, offset + 2);
        }

        internal void SetFakeAllocmem(List<byte> rom, int size) => throw new NotImplementedException("issue 7: Neo Geo output");
        internal void PrecompileCode(Compilers compiler) => throw new NotImplementedException("issue 4: script compiler");
        internal void CompileCode(CrunchMode crunchMode) => throw new NotImplementedException("issue 4: script compiler");
        internal void AddProjectHeader(Compilers compiler, CrunchMode crunchMode) => throw new NotImplementedException("issue 7: Neo Geo output");
        internal (CartridgeBank blockFlags, CartridgeBank blockActorFlags) AddMiscData() => throw new NotImplementedException("issue 5: graphics");
        internal void PatchCartridgeToROM(List<byte> rom, int baseAddress, int pointerOffset) => throw new NotImplementedException("issue 7: Neo Geo output");
        internal void PatchRedirects(List<byte> rom) => throw new NotImplementedException("issue 7: Neo Geo output");
        internal void PostFixROM(List<byte> rom, CartridgeBank blockImages, CartridgeBank unused, CartridgeBank animationFrames, CartridgeBank actors, CartridgeBank animations, CartridgeBank blockFlags, CartridgeBank blockActorFlags) => throw new NotImplementedException("issue 7: Neo Geo output");
        internal void Finished() => throw new NotImplementedException("issue 7: Neo Geo output");
    }
}
