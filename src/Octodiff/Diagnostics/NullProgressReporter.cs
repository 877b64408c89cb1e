/*
 * Progress reporter that ignores every report, for when no output is wanted.
 */
namespace Octodiff.Diagnostics
{
    public class NullProgressReporter : IProgressReporter
    {
        public NullProgressReporter()
        {
        }

        public void ReportProgress (string operation, long currentPosition, long total)
        {
        }
    }
}
