/*
 * Component whose Start and Update hooks are both empty, so it adds no per-frame work.
 */
using UnityEngine;

public class FeatureSmallDot : MonoBehaviour {

    void Start()
    {
    
    }
    
    void Update()
    {
    
    }
}
