using System.Diagnostics;

namespace ADCRLib
{
	/// <summary>Names the running method for traces.</summary>
	public static class FunctionName
	{
		/// <summary>"Type.Method" of the caller.</summary>
		public static string Get()
		{
			StackFrame frame = new StackFrame(1, false);
			System.Reflection.MethodBase method = frame.GetMethod();
			return method == null ? string.Empty : (method.DeclaringType == null ? string.Empty : method.DeclaringType.Name + ".") + method.Name;
		}
	}
}
