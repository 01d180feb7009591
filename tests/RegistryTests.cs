using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A component created from its prefab.</summary>
[PMPrefab("tests/Probe")]
public class RegistryProbe : PMComponent
{
	public UILabel label;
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

		probe.Release();
		Assert.True(PMComponent.InstanceExists<RegistryProbe>());
		EngineLoop.Frame();

		Assert.True(probe == null);
		Assert.False(PMComponent.InstanceExists<RegistryProbe>());
		Assert.Null(PMComponent.GetInstance<RegistryProbe>(false));
	}

	[Fact]
	public void BaseNameFindsASubclassOnlyWithRegisterBase()
	{
		var go = new GameObject("Reels");
		var spin = go.AddComponent<TALLALOR.kingcatSS.SpinReelset>();
		var award = go.AddComponent<PMStandaloneAwards>();
		var plain = go.AddComponent<PlayerAwards>();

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

		host.ExecutePendingModal(() => ran++);
		EngineLoop.RunFrames(5);
		Assert.Equal(0, ran);

		indicator.Release();

		Assert.True(EngineLoop.RunUntil(() => ran == 1, 10));
		Assert.False(PMComponent.ModalExists);
	}
}
