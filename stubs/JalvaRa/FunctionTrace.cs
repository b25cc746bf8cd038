// Stands in for JalvaRa.Diagnostics.FunctionTrace from the JalvaRa diagnostics library (not served by any registry here):
// per-method tracing that writes through System.Diagnostics.Trace.
using System.Diagnostics;
using System.Reflection;

namespace JalvaRa.Diagnostics
{
	/// <summary>
	/// One traced call of a method: Enter writes the entry line, Log and Error write lines tagged with the
	/// method, Exit writes the exit line with the time spent.
	/// </summary>
	public class FunctionTrace
	{
		private readonly string _method;
		private readonly Stopwatch _watch = Stopwatch.StartNew();

		private FunctionTrace(MethodBase method)
		{
			_method = method == null ? "?" : (method.DeclaringType == null ? method.Name : method.DeclaringType.Name + "." + method.Name);
		}

		public static FunctionTrace Enter(MethodBase method)
		{
			var trace = new FunctionTrace(method);
			Trace.WriteLine("Enter " + trace._method);
			return trace;
		}

		public void Log(string message)
		{
			Trace.WriteLine(_method + ": " + message);
		}

		public void Error(string format, params object[] args)
		{
			Trace.TraceError(_method + ": " + string.Format(format, args));
		}

		public void Exit()
		{
			Trace.WriteLine("Exit " + _method + " (" + _watch.ElapsedMilliseconds + " ms)");
		}
	}
}
