using UnityEngine;

/// <summary>
/// Carries only the registration and modal attributes; it has no behaviour of its own.
/// </summary>
[PMRegisterBase(true)]
[PMModalComponent(true)]
public class PMStandaloneAwards : PMComponent
{
    public PMStandaloneAwards() : base() { }
}
