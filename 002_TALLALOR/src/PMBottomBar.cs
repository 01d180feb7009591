/*
 * Component whose Start method is empty, so it adds nothing beyond PMComponent.
 */
using UnityEngine;

public class PMBottomBar : PMComponent
{
    private void Start()
    {
    }
}
