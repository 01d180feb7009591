/*
 * Symbol controller for scatters that adds nothing to SymbolController.
 */
using UnityEngine;
using TALLALOR;

public class WWScatController : SymbolController {
}
