/*
 * Exposes two StringBuilder properties that hold activity text.
 */
using System.Text;

namespace FileCopier.Interfaces
{
    public interface ILogController
    {
        StringBuilder ActivityRef { get; }
        StringBuilder Activity { get; }
    }
}
