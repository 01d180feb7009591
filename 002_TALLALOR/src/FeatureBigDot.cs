using UnityEngine;

/// <summary>
/// No behaviour; big dots are told apart by sprite name in ProcessCollision.
/// </summary>
public class FeatureBigDot : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
