/// <summary>
/// The scene that holds the component: GetInstance loads it (additively or in place of the current one).
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public class PMSceneAttribute : System.Attribute
{
	public string SceneName;
	public bool Additive;

	public PMSceneAttribute(string scene, bool additive)
	{
		SceneName = scene;
		Additive = additive;
	}
}
