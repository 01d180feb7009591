/*
 * Inspector-set numbers for a reel grid's layout; holds no logic.
 */
using UnityEngine;

public class ReelsetHelper : MonoBehaviour {
	
	public int symbolWidth;
	public int symbolHeight;
	
	public int reelCount;
	public int maxSymbolsPerReel;
	
	public float reelGap;
}
