using System.Collections.Generic;

namespace Scorpion.Data
{
    public enum CrunchMode
    {
        NoCrunch
    }

    /// <summary>
    /// One block of data the runtime finds by its address once the cartridge is laid out.
    /// </summary>
    public class CartridgeBank
    {
        public string Name;
        public int Id;
        public byte[] Bytes;
        public CrunchMode CrunchMode;
        public string Description;
        /// <summary>Where the bank starts in the program image, set when it is laid out.</summary>
        public int Address;
    }

    /// <summary>
    /// The banks of a build, in the order they were added.
    /// </summary>
    public class Cartridge
    {
        public List<CartridgeBank> Banks = new List<CartridgeBank>();

        public CartridgeBank AddBank(string name, int id, byte[] bytes, CrunchMode crunchMode, string description)
        {
            var bank = new CartridgeBank { Name = name, Id = id, Bytes = bytes, CrunchMode = crunchMode, Description = description };
            Banks.Add(bank);
            return bank;
        }
    }
}
