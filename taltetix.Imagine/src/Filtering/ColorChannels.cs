/*
 * Names the four channels with indices 0 to 3, alpha first.
 */
namespace taltetix.Imagine.Filtering
{
    public enum ColorChannels : int
    {
        A = 0, R = 1, G = 2, B = 3
    }
}
