/*
 * Adds no members of its own and behaves exactly as PMNetworkFB.
 */
using UnityEngine;

public class PMNetworkDuels : PMNetworkFB
{
}
