/*
 * Initialize only writes a fixed liveness message to standard output.
 */
namespace Brarebex.EvdaDor.DocumentConversion
{
    public static class Anchor
    {
        public static void Initialize()
        {
            System.Console.WriteLine("I'm alive");
        }
    }
}
