/*
 * Plays a landing sound as each reel stops, and a scatter sound chosen by how many award-free
 * scatters are showing. The scatter sound is held back unless the landing reel itself shows such a
 * scatter and enough reels are still not bouncing back to reach the count ScattersNeeded asks for.
 */
using UnityEngine;
using ReelsetTypes;
public class SoundHandler : ReelsetEventHandler
{
	public AudioClip 	landSound;
	public AudioClip 	bellSound;
	public AudioClip 	respinSound;
	public int minScatters = 3;
	public int[] extraGamesBonus = new int[]{5,5,5,5};
	public int[] freeGamesBonus = new int[]{10,10,10,10};
	public static bool soundOn = true;

	public AudioClip[] scatterSounds = new AudioClip[5];

	/// <summary>
	/// Starts at minScatters and skips zero bonus entries, reading freeGamesBonus after a "normal"
	/// spin and extraGamesBonus otherwise; with minScatters 3 and freeGamesBonus {0,10,10,10} it
	/// returns 4, and with every entry zero it returns minScatters plus the array length.
	/// </summary>
	public int ScattersNeeded()
	{
		int scattersNeeded = minScatters;

		if (PMSharedData.lastSpinType == "normal")
		{
			while (freeGamesBonus[scattersNeeded-minScatters] == 0)
			{
				scattersNeeded++;
				
				if (scattersNeeded-minScatters >= freeGamesBonus.Length)
				{
					break;
				}
			}
		}
		else
		{
			while (extraGamesBonus[scattersNeeded-minScatters] == 0)
			{
				scattersNeeded++;
				
				if (scattersNeeded-minScatters >= extraGamesBonus.Length)
				{
					break;
				}
			}
		}

		
		return scattersNeeded;
	}

	protected virtual bool EnoughScattersOnReel(Reelset reelset, int reelID)
	{
		for (int i = 0; i < reelset.GetVisibleSymbols(reelID); ++i)
		{
			SymbolData symbol = reelset.symbols.GetSymbolData(reelset.GetSymbolID(reelID, i));
			
			if (symbol.scatter && symbol.awardFree)
			{
				return true;
			}
		}
		
		return false;
	}
	
	protected virtual bool EnoughReelsSpinning(Reelset reelset, int reelID, int scattersFound, int scattersNeeded)
	{		
		int remainingReels = 0;
		
		for (int i = 0; i < reelset.ReelsCount; ++i)
		{
			if (reelset.GetSpinState(i) != eSpinState.SpinState_BounceBack)
			{
				++remainingReels;
			}
		}
		
		// With 3 needed, 1 found and 2 reels not bouncing back, 2 < 2 is false and no scatter
		// sound plays.
		return scattersNeeded - scattersFound < remainingReels;
	}

	void PlayScatterSound(Reelset reelset, int reelID)
	{
		int scattersFound = 0;
		for (int i = 0; i < reelset.ReelsCount; ++i)
		{
			// Idle reels are left out, so only reels that are moving or landing add to the count.
			if (reelset.GetSpinState(i) == eSpinState.SpinState_Idle)
				continue;

			for (int j = 0; j < reelset.GetVisibleSymbols(i); ++j)
			{
				SymbolData symbol = reelset.symbols.GetSymbolData(reelset.GetSymbolID(i, j));

				if (symbol.scatter && symbol.awardFree)
				{
					++scattersFound;
				}
			}
		}

		if (scattersFound == 0)
		{
			return;
		}

		if (EnoughScattersOnReel(reelset, reelID) && EnoughReelsSpinning(reelset, reelID, scattersFound, ScattersNeeded()))
		{
			// The clip index is capped at the last clip, so 7 scatters with 5 clips plays clip 4.
			PMMusicSource.instance.PlayOneShot(scatterSounds[Mathf.Min(scatterSounds.Length, scattersFound) - 1], 1.0f);
		}
	}
	
	protected int ScatterCount(Reelset reelset)
	{
		int scatters = 0;
		for (int i = 0; i < reelset.ReelsCount; ++i)
		{
			for (int j = 0; j < reelset.GetVisibleSymbols(i); ++j)
			{
				// Reads target symbols, the outcome the reels will stop on, not the symbols shown
				// now.
				SymbolData symbol = reelset.symbols.GetSymbolData(reelset.GetTargetSymbolID(i, j));
				if (symbol.scatter && symbol.awardFree)
				{
					++scatters;
				}
			}	
		}
		return scatters;
	}

	public override void OnReelLand(Reelset reelset, int reelID)
	{
		PMMusicSource.instance.PlayOneShot(landSound, 1.0f);
		PlayScatterSound(reelset, reelID);
	}
}
