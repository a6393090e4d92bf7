using System.Collections.Generic;

namespace M68K_CSharp
{
    public enum Sizes
    {
        B,
        W,
        L
    }

    public enum AddressRegisters
    {
        A0,
        A1,
        A2,
        A3
    }

    public enum DataRegisters
    {
        D0,
        D1,
        D2,
        D3
    }

    /// <summary>
    /// An is the register itself, An_In the memory it points at.
    /// </summary>
    public enum MoveModes
    {
        An,
        An_In
    }

    /// <summary>
    /// The 68000's condition field of Bcc; True is BRA.
    /// </summary>
    public enum ConditionCodes
    {
        True = 0x0,
        NotEqual = 0x6,
        Equal = 0x7,
        GreaterOrEqual = 0xC,
        LessThan = 0xD,
        GreaterThan = 0xE,
        LessOrEqual = 0xF
    }

    public enum Directions
    {
        R,
        L
    }

    /// <summary>
    /// 68000 instructions as big-endian bytes. Memory operands are d16(An), so an instruction's
    /// length does not depend on its displacement.
    /// </summary>
    public static class M68K
    {
        const int ModeDn = 0, ModeAn = 1, ModeAnIndirect = 2, ModeDisplacement = 5, ModeSpecial = 7, RegImmediate = 4;

        static List<byte> Words(params int[] words)
        {
            var bytes = new List<byte>();
            foreach (int w in words)
            {
                Functions_ByteSerialization.AddWord(bytes, w);
            }
            return bytes;
        }

        /// <summary>MOVE's own size field: byte 1, long 2, word 3.</summary>
        static int MoveSize(Sizes size) => size == Sizes.B ? 0x1000 : size == Sizes.W ? 0x3000 : 0x2000;

        /// <summary>The size field of the other instructions, bits 7-6.</summary>
        static int Size(Sizes size) => (int)size << 6;

        static int Move(Sizes size, int dstReg, int dstMode, int srcMode, int srcReg) =>
            MoveSize(size) | (dstReg << 9) | (dstMode << 6) | (srcMode << 3) | srcReg;

        /// <summary>MOVEA.s d16(As),Ad</summary>
        public static List<byte> MOVE(Sizes size, AddressRegisters source, int displacement, AddressRegisters destination) =>
            Words(Move(size, (int)destination, ModeAn, ModeDisplacement, (int)source), displacement);

        /// <summary>MOVE.s d16(As),Dd</summary>
        public static List<byte> MOVE(Sizes size, AddressRegisters source, int displacement, DataRegisters destination) =>
            Words(Move(size, (int)destination, ModeDn, ModeDisplacement, (int)source), displacement);

        /// <summary>MOVE.s Ds,d16(Ad)</summary>
        public static List<byte> MOVE(Sizes size, DataRegisters source, AddressRegisters destination, int displacement) =>
            Words(Move(size, (int)destination, ModeDisplacement, ModeDn, (int)source), displacement);

        /// <summary>MOVE between address registers or the memory they point at, e.g. MOVEA.L (A3),A3.</summary>
        public static List<byte> MOVE(Sizes size, AddressRegisters source, MoveModes sourceMode, AddressRegisters destination, MoveModes destinationMode) =>
            Words(Move(size, (int)destination, destinationMode == MoveModes.An ? ModeAn : ModeAnIndirect, sourceMode == MoveModes.An ? ModeAn : ModeAnIndirect, (int)source));

        /// <summary>MOVE.s #value,Dd</summary>
        public static List<byte> MOVEConstant(Sizes size, int value, DataRegisters destination)
        {
            int opcode = Move(size, (int)destination, ModeDn, ModeSpecial, RegImmediate);
            return size == Sizes.L ? Words(opcode, value >> 16, value) : Words(opcode, size == Sizes.B ? value & 0xFF : value);
        }

        /// <summary>SUB.s d16(An),Dd</summary>
        public static List<byte> SUB(Sizes size, AddressRegisters source, int displacement, DataRegisters destination) =>
            Words(0x9000 | ((int)destination << 9) | Size(size) | (ModeDisplacement << 3) | (int)source, displacement);

        /// <summary>ADD.s Ds,Dd or SUB.s Ds,Dd</summary>
        public static List<byte> ADD(Sizes size, DataRegisters source, DataRegisters destination, bool subtract = false) =>
            Words((subtract ? 0x9000 : 0xD000) | ((int)destination << 9) | Size(size) | (int)source);

        /// <summary>SUBQ.s #data,d16(An), data 1 to 8</summary>
        public static List<byte> SUBQ(Sizes size, int data, AddressRegisters destination, int displacement) =>
            Words(0x5100 | ((data & 7) << 9) | Size(size) | (ModeDisplacement << 3) | (int)destination, displacement);

        /// <summary>CMP.s d16(An),Dd</summary>
        public static List<byte> CMP(Sizes size, AddressRegisters source, int displacement, DataRegisters destination) =>
            Words(0xB000 | ((int)destination << 9) | Size(size) | (ModeDisplacement << 3) | (int)source, displacement);

        /// <summary>CMP.s Ds,Dd</summary>
        public static List<byte> CMP(Sizes size, DataRegisters source, DataRegisters destination) =>
            Words(0xB000 | ((int)destination << 9) | Size(size) | (int)source);

        /// <summary>EXT.W or EXT.L Dn: widens a signed value to the size given.</summary>
        public static List<byte> EXT(Sizes size, DataRegisters register) =>
            Words((size == Sizes.L ? 0x48C0 : 0x4880) | (int)register);

        /// <summary>LSR or LSL #count,Dn, count 1 to 8</summary>
        public static List<byte> LS(Directions direction, Sizes size, int count, DataRegisters register) =>
            Words(0xE008 | ((count & 7) << 9) | ((int)direction << 8) | Size(size) | (int)register);

        /// <summary>CLR.s Dn</summary>
        public static List<byte> CLR(Sizes size, DataRegisters register) => Words(0x4200 | Size(size) | (int)register);

        /// <summary>LEA d16(As),Ad</summary>
        public static List<byte> LEA(AddressRegisters source, int displacement, AddressRegisters destination) =>
            Words(0x41E8 | ((int)destination << 9) | (int)source, displacement);

        /// <summary>ADDA.L Ds,Ad</summary>
        public static List<byte> ADDA(DataRegisters source, AddressRegisters destination) =>
            Words(0xD1C0 | ((int)destination << 9) | (int)source);

        /// <summary>MULU.W #value,Dd</summary>
        public static List<byte> MULU(int value, DataRegisters destination) =>
            Words(0xC0FC | ((int)destination << 9), value);

        /// <summary>SWAP Dn: exchanges the register's halves.</summary>
        public static List<byte> SWAP(DataRegisters register) => Words(0x4840 | (int)register);

        /// <summary>JMP (An), or JMP d16(An) for a non-zero displacement</summary>
        public static List<byte> JMP(AddressRegisters register, int displacement = 0) =>
            displacement == 0 ? Words(0x4EC0 | (ModeAnIndirect << 3) | (int)register) : Words(0x4EC0 | (ModeDisplacement << 3) | (int)register, displacement);

        /// <summary>JMP (xxx).L</summary>
        public static List<byte> JMP(int address) => Words(0x4EF9, address >> 16, address);

        /// <summary>
        /// Bcc to the address distance bytes from the branch itself: Bcc.S with an 8-bit
        /// displacement when short, else Bcc.W.
        /// </summary>
        public static List<byte> B(ConditionCodes condition, int distance, bool isShort)
        {
            int opcode = 0x6000 | ((int)condition << 8);
            return isShort ? Words(opcode | ((distance - 2) & 0xFF)) : Words(opcode, distance - 2);
        }

        public static List<byte> NOP() => Words(0x4E71);

        public static List<byte> RTS() => Words(0x4E75);
    }
}
