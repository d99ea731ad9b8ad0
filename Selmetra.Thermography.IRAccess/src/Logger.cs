/*
 * Provides a static writeMessage call that accepts a string and returns without acting on it.
 */
namespace Selmetra.Thermography.IRAccess
{
    public class Logger
    {
        public static void writeMessage(string message)
        {
        }
    }
}
