/*
 * Shared task helpers: a completed Task, a default CancellationToken that never cancels, and a
 * shared token source.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Core.Utils
{
	public static class TaskUtils
    {
		public static Task Void { get { return Task.CompletedTask; } }
        public static CancellationToken DefaultCT;        
		public static CancellationTokenSource DefaultCTS = new CancellationTokenSource();
    }
}
