// What the tests that drive the host share: saved numbers read in the invariant culture, and a
// prefs file of their own for the tests that start the host again on what it saved.
using System;
using System.Globalization;
using System.IO;

public abstract class HostTests : IDisposable
{
	protected readonly string prefsPath = Path.Combine(Path.GetTempPath(), "hosttests-" + Guid.NewGuid().ToString("N") + ".prefs");

	protected HostTests()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
	}

	public void Dispose() { File.Delete(prefsPath); }
}
