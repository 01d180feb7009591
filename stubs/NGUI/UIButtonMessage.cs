// Stand-in for NGUI's UIButtonMessage: a click on its object sends the named message to the target.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		var receiver = target != null ? target : gameObject;
		if (!string.IsNullOrEmpty(functionName))
			receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
