// Stand-in for the vendor GNSS SDK: the Begin/End pairs of its drivers (Brimeto.Ssi.DriverCommon).
using System;
using System.Threading.Tasks;

namespace Brimeto.Ssi.DriverCommon
{
	/// <summary>
	/// Runs a synchronous driver call on the thread pool; the callback gets the result to hand to
	/// End, which returns its value or rethrows its exception.
	/// </summary>
	public static class AsyncOperation
	{
		public static IAsyncResult Begin(Action action, AsyncCallback callback)
		{
			return Begin(() => { action(); return true; }, callback);
		}

		public static IAsyncResult Begin<T>(Func<T> function, AsyncCallback callback)
		{
			var task = Task.Run(function);
			if (callback != null)
			{
				task.ContinueWith(t => callback(t));
			}
			return task;
		}

		public static void End(IAsyncResult asyncResult)
		{
			((Task)asyncResult).GetAwaiter().GetResult();
		}

		public static T End<T>(IAsyncResult asyncResult)
		{
			return ((Task<T>)asyncResult).GetAwaiter().GetResult();
		}
	}
}
