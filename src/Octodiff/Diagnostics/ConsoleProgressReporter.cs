/*
 * Tracks a percentage per operation, keeping it only at new multiples of ten; a change of
 * operation resets it.
 */
namespace Octodiff.Diagnostics
{
    public class ConsoleProgressReporter : IProgressReporter
    {
        public ConsoleProgressReporter()
        {
        }

        public void ReportProgress (string operation, long currentPosition, long total)
        {
            // Rounds to nearest: 456 of 1000 gives 45.6 plus 0.5, so 46.
            int pc = (int)(((currentPosition / (double)total) * 100.0) + 0.5);

            if(currentOperation != operation)
            {
                progressPercentage = -1;
                currentOperation = operation;
            }

            if(progressPercentage != pc &&
                pc % 10 == 0)
            {
                progressPercentage = pc;
            }
        }

        string currentOperation;
        int progressPercentage;
    }
}
