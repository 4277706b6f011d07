namespace CartridgeCreator.ZX81_ZXC3
{
    /// <summary>
    /// The ZX81 ZXC3 panel: the Spectrum ZXC4 panel serving another computer and board.
    /// </summary>
    public class ZXC3CartridgeCreator : ZXC4.ZXC4CartridgeCreator
    {
        public ZXC3CartridgeCreator() : base("ZX81", "ZXC3")
        {
        }
    }
}
