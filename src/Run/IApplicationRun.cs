/*
 * Common contract for every startup mode: Run performs it and returns the exit code.
 */
namespace FileCopier.Run
{
    public interface IApplicationRun
    {
        int Run();
    }
}
