/*
 * Contract to run a command with arguments, returning an integer.
 */
namespace Telrevex.UNC_Authenticator
{
    public interface IWindowsServiceCommandExecutor
    {
        int ExecuteCommand(string cmd, string args);
    }
}
