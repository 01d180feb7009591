using UnityEngine;
using System.Collections.Generic;

namespace TALLALOR {
	public class BaseEventHandler<GameplayType, Screens, GameNetwork> : DefaultEventHandler<GameplayType>
		where GameplayType : BaseGameplay<Screens, GameNetwork>
		where Screens : PMBaseScreens
		where GameNetwork : BaseGameNetwork
	{

		/// <summary>
		/// If the win music is randomized and yet dependent on the win amount.
		/// </summary>
		public bool randomWinMusic = false;
		
		/// <summary>
		/// If the reelset shall play win music after a feature spin.
		/// </summary>
		public bool featureWinMusic = true;

		/// <summary>
		/// The sound that will be played when the spin starts.
		/// </summary>
		public AudioClip spinStartSound;

		/// <summary>
		/// Static, so a spin start on any handler stops music that another handler started.
		/// </summary>
		private static GameObject winMusicContainer = null;

		protected virtual void HandleWinMusic(Reelset reelset) {
			// Plays after a normal spin with no free games left, or after any spin when
			// featureWinMusic is set.
			if ((PMSharedData.freeGames == 0 && PMSharedData.lastSpinType == "normal") || featureWinMusic) {
				List<AudioClip> winmusic = PMComponent.GetInstance<GameplayType>(true).winMusic;
				if (currentWin > 0 && winmusic.Count > 0) {
					// A fresh container is made for each win and destroyed when the next spin
					// starts.
					winMusicContainer = new GameObject("WinMusicContainer");
					// With the flag set, the clip follows the win-to-bet ratio, clamped to the
					// list. For example, a win of 250 on a bet of 100 gives 2, which becomes the
					// last index when there are fewer than 3 clips.
					int index = randomWinMusic ? Mathf.Max(0, Mathf.Min(winmusic.Count - 1, Mathf.FloorToInt(currentWin / PMSharedData.lastTotalBet))) : Random.Range(0, winmusic.Count);
					PMMusicSource.instance.PlaySound(winmusic[index], false, true, winMusicContainer, PMPlayerPrefs.GetFloat("MusicVolume", 0.6f));
				}
			}
		}

		protected override void SpinCompleted(Reelset reelset) {
			base.SpinCompleted(reelset);
			HandleWinMusic(reelset);
		}

		public override void OnSpinStart(Reelset reelset, int reelID) {			
			// Reel 0 marks the start of a spin, so the music stops and the start sound plays once
			// per spin, not once per reel.
			if (reelID == 0 && winMusicContainer) {
				Destroy(winMusicContainer);
				winMusicContainer = null;
			}
			if (reelID == 0) {
				PMMusicSource.instance.PlayOneShot(spinStartSound, 1f);
			}
			base.OnSpinStart(reelset, reelID); 
		}
		
		protected override void CheckAwards(Reelset reelset) {
			base.CheckAwards(reelset);
		}
	}
}
