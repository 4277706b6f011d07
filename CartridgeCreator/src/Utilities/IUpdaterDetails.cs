/*
 * Declares a contract holding the name of the last update package.
 */
namespace CartridgeCreator.Utilities
{
    public interface IUpdaterDetails
    {
        string LastUpdatePackage { get; set; }
    }
}
