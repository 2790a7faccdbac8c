/*
 * Stand-in for the RENRIVAN.DataManager library's settings-file proxy, which cannot be had here.
 * DataManagerHelper only creates and stores it, so it has no members.
 */
namespace RENRIVAN.DataManager.IFOFile
{
    /// <summary>
    /// settings-file proxy
    /// </summary>
    public class IFOFileProxy
    {
    }
}
