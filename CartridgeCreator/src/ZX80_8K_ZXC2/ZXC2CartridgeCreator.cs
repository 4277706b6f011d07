namespace CartridgeCreator.ZX80_8K_ZXC2
{
    /// <summary>
    /// The ZX80 8K ZXC2 panel: the Spectrum ZXC4 panel serving another computer and board.
    /// </summary>
    public class ZXC2CartridgeCreator : ZXC4.ZXC4CartridgeCreator
    {
        public ZXC2CartridgeCreator() : base("ZX80 8K", "ZXC2")
        {
        }
    }
}
