// Stand-in for Octodiff's IProgressReporter (Octodiff delta library): what a long operation tells
// of its progress. The game's own src/Octodiff holds two reporters that implement it.
namespace Octodiff.Diagnostics
{
	public interface IProgressReporter
	{
		void ReportProgress(string operation, long currentPosition, long total);
	}
}
