using UnityEngine;

/// <summary>
/// Marks one page of a paged screen; ToggleScreen steps through the pages in name order.
/// </summary>
public class PMScreenContainer : MonoBehaviour
{
}
