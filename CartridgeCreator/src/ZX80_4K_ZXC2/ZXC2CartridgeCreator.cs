namespace CartridgeCreator.ZX80_4K_ZXC2
{
    /// <summary>
    /// The ZX80 4K ZXC2 panel: the Spectrum ZXC4 panel serving another computer and board.
    /// </summary>
    public class ZXC2CartridgeCreator : ZXC4.ZXC4CartridgeCreator
    {
        public ZXC2CartridgeCreator() : base("ZX80 4K", "ZXC2")
        {
        }
    }
}
