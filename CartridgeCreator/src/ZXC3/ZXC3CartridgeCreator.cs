namespace CartridgeCreator.ZXC3
{
    /// <summary>
    /// The Spectrum ZXC3 panel: the Spectrum ZXC4 panel serving another computer and board.
    /// </summary>
    public class ZXC3CartridgeCreator : ZXC4.ZXC4CartridgeCreator
    {
        public ZXC3CartridgeCreator() : base("Spectrum", "ZXC3")
        {
        }
    }
}
