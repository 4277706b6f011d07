namespace CartridgeCreator.ZX80_4K_ZXC3
{
    /// <summary>
    /// The ZX80 4K ZXC3 panel: the Spectrum ZXC4 panel serving another computer and board.
    /// </summary>
    public class ZXC3CartridgeCreator : ZXC4.ZXC4CartridgeCreator
    {
        public ZXC3CartridgeCreator() : base("ZX80 4K", "ZXC3")
        {
        }
    }
}
