namespace CartridgeCreator.ZX80_8K_ZXC4
{
    /// <summary>
    /// The ZX80 8K ZXC4 panel: the Spectrum ZXC4 panel serving another computer and board.
    /// </summary>
    public class ZXC4CartridgeCreator : ZXC4.ZXC4CartridgeCreator
    {
        public ZXC4CartridgeCreator() : base("ZX80 8K", "ZXC4")
        {
        }
    }
}
