/*
 * Declares a scope that takes a named speech command with an argument and returns a boolean
 * result.
 */
namespace Melravik.Speech
{
    public interface ISpeechScope
    {
        bool HandleCommand(string commandName, object argument);
    }
}
