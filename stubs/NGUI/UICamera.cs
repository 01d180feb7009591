// Stand-in for NGUI's UICamera: marks a camera as one that takes NGUI input; the host sends the input itself.
using UnityEngine;

public class UICamera : MonoBehaviour
{
}
