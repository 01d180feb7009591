using UnityEngine;
using Custom.Json;

/// <summary>
/// Bottom bar component; it has no behaviour of its own yet.
/// </summary>
public class PMBottomBar : PMComponent
{
    private void Start()
    {
    }
}
