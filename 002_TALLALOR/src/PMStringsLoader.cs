using UnityEngine;

public class PMStringsLoader : MonoBehaviour {
	
	public TextAsset stringData;

	// Use this for initialization
	void Start () {
		// Passes reset true, so each loader replaces all previously loaded tables.
		PMStrings.loadStringData(stringData.name, stringData.text, true);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
