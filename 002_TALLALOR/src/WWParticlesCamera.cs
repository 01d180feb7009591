/*
 * An empty MonoBehaviour that adds no behaviour of its own.
 */
using UnityEngine;
using TALLALOR;

public class WWParticlesCamera : MonoBehaviour {
}
