// FileProgram, FileZX80 and FileZX81 name this class Prom.
global using Prom = CartridgeCreator.PROM;

namespace CartridgeCreator
{
    /// <summary>
    /// The cartridge image builder: lays the menu and programs out in 16K banks.
    /// </summary>
    internal class PROM
    {
        /// <summary>
        /// A place in the cartridge image: a 16K bank and an offset within it.
        /// </summary>
        public class Location
        {
            public uint bank;
            public uint address;
        }
    }
}
