using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on an empty engine: no objects, no registered instances, fresh prefs, and the
/// "RuntimeUI" root that new dialogs go under.
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "games-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		EngineLoop.Reset();
		PMComponent.ClearAll();
		PMComponent.UpdateModal();
		Debug.verbose = false;
		Application.persistentDataPath = dataPath;
		new GameObject("RuntimeUI") { tag = "RuntimeUI" };
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset();
		PMComponent.ClearAll();
		PMComponent.UpdateModal();
	}
}
