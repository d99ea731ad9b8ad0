using Xunit;

// The program's parts keep process-wide state (the image cache, the current folder, environment settings
// the stand-ins read), as the single-threaded program does: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selmetra.Tests
{
	static class TestSetup
	{
		// Under Mono, Windows Forms loads GTK+ 2 the first time it starts; OpenCV's native library brings
		// GTK+ 3, and GTK+ 2 started after it aborts the process. The program always starts Windows Forms
		// first (its main window); the tests do the same before any test runs.
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void StartWindowsFormsFirst()
		{
			new System.Windows.Forms.Form().Dispose();
		}
	}
}

namespace System.Runtime.CompilerServices
{
	// Declared here: .NET Framework 4.8 lacks it; the compiler recognises it by name.
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	sealed class ModuleInitializerAttribute : Attribute { }
}
