// What the tests that drive the host share: saved numbers read in the invariant culture, a prefs
// file of their own for the tests that start the host again on what it saved, and a car's heading.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public abstract class HostTests : IDisposable
{
	protected readonly string prefsPath = Path.Combine(Path.GetTempPath(), "hosttests-" + Guid.NewGuid().ToString("N") + ".prefs");

	protected HostTests()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
	}

	public void Dispose() { File.Delete(prefsPath); }

	/// <summary>The car's driving direction (its x), in degrees from +x towards +z.</summary>
	protected static float Heading(CarScript cs) { return Mathf.Atan2(cs.transform.right.z, cs.transform.right.x) * Mathf.Rad2Deg; }
}
