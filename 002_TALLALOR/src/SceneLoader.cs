/*
 * Loads the named scene, either at Start when onStart is set or on each click while the component
 * is enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : PMComponent 
{
	public string sceneName;
	public bool onStart;

	// Use this for initialization
	void Start () 
	{
		if (onStart)
			SceneManager.LoadScene(sceneName);
	}
	
	void OnClick () 
	{
		if (!enabled)
			return;
		SceneManager.LoadScene(sceneName);
	}
	
}
