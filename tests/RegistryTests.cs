/*
 * Checks how components register and are found by type and by name. A prefab-built instance is
 * cached and reused until its release, and it is gone once a frame has run. A generic type is
 * found under its registered name, and a subclass can answer for its base name. A modal instance
 * holds back pending actions until it is released.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A component created from its prefab.</summary>
[PMPrefab("tests/Probe")]
public class RegistryProbe : PMComponent
{
	public UILabel label;
}

/// <summary>A generic component, registered under its name without the generic suffix.</summary>
public class RegistryGenericProbe<T> : PMComponent
{
}

public class RegistryTests : EngineTest
{
	[Fact]
	public void PrefabInstanceRegistersAndIsForgottenOnceDestroyed()
	{
		var probe = PMComponent.GetInstance<RegistryProbe>();

		Assert.NotNull(probe);
		Assert.NotNull(probe.label);
		Assert.Equal("RuntimeUI", probe.transform.parent.name);
		Assert.Same(probe, PMComponent.GetInstance<RegistryProbe>());

		// Right after the release the instance is still registered; it only goes once a frame has
		// run.
		probe.Release();
		Assert.True(PMComponent.InstanceExists<RegistryProbe>());
		EngineLoop.Frame();

		// Both operators are checked because Unity's overloaded equality reports a destroyed
		// object as null while the C# reference still exists.
		Assert.True(probe == null);
		Assert.False(probe != null);
		Assert.False(PMComponent.InstanceExists<RegistryProbe>());
		Assert.Null(PMComponent.GetInstance<RegistryProbe>(false));

		// A generic type is found under its registered name.
		var prefab = new GameObject("Generic");
		// Kept inactive because Unity holds back Awake on components of an inactive object, so the
		// template's own component does not start.
		prefab.SetActive(false);
		var generic = PMComponent.NewInstance(prefab.AddComponent<RegistryGenericProbe<int>>());
		Assert.NotNull(generic);
		Assert.Same(generic, PMComponent.GetInstance<RegistryGenericProbe<int>>());
	}

	[Fact]
	public void BaseNameFindsASubclassOnlyWithRegisterBase()
	{
		var go = new GameObject("Reels");
		var spin = go.AddComponent<TALLALOR.kingcatSS.SpinReelset>();
		var award = go.AddComponent<PMStandaloneAwards>();
		var plain = go.AddComponent<PlayerAwards>();

		// The spin reelset also answers for its base type's name, while the other two are found
		// only under their own types.
		Assert.Same(spin, PMComponent.GetInstance<BaseSpinReelset>(false));
		Assert.Same(spin, PMComponent.GetInstance("BaseSpinReelset"));
		Assert.Same(award, PMComponent.GetInstance<PMStandaloneAwards>(false));
		Assert.Same(plain, PMComponent.GetInstance<PlayerAwards>(false));
		Assert.False(PMComponent.InstanceExists("PMComponent"));
	}

	[Fact]
	public void ModalComponentBlocksUntilReleased()
	{
		var ran = 0;
		var host = new GameObject("Host").AddComponent<PlayerAwards>();

		var indicator = PMComponent.GetInstance<PMLoadingIndicator>();
		Assert.True(PMComponent.ModalExists);

		// The action is queued behind the loading indicator and waits five frames without running
		// until the indicator is released.
		host.ExecutePendingModal(() => ran++);
		EngineLoop.RunFrames(5);
		Assert.Equal(0, ran);

		indicator.Release();

		Assert.True(EngineLoop.RunUntil(() => ran == 1, 10));
		Assert.False(PMComponent.ModalExists);
	}
}
