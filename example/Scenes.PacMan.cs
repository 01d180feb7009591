using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// PacMan's part of its scene: the top reelset of Pacmans and ghosts over the reels, the wild
	/// zone that a run of Pacmans leaves, and the maze bonus screen.
	/// </summary>
	public static partial class Scenes
	{
		static partial void PacManGame(Transform ui, Component gameplay, GameServer.GameData data, string shortName)
		{
			var handler = ui.Find("Reels/Reelset").GetComponent<TALLALOR.PacMan.EventHandler>();
			if (handler == null)
				return;

			var reels = ui.Find("Reels");
			int reelCount = data.gameReels.Split(',').Length;
			handler.topReelset = BuildOverlayReelset("TopReelset", reels, new List<string> { "PACMAN", "GHOST1", "GHOST2", "GHOST3", "GHOST4", "PACMAN_BACK" }, reelCount, 1);
			for (int reel = 0; reel < reelCount; reel++)
				for (int pos = 0; pos < handler.topReelset.GetReelHeight(reel); pos++)
					handler.topReelset.SetDirectReelItem(reel, pos, 1 + pos % 4, true);
			handler.wildZoneReelset = BuildOverlayReelset("WildZone", reels, new[] { "EMPTY" }.Concat(Enumerable.Range(1, reelCount).Select(n => n + "x" + data.rows)).ToList(), reelCount, 1);
			handler.wildZoneHeight = data.rows;
			handler.wildSounds = Enumerable.Range(1, reelCount).Select(n => Resources.Load<AudioClip>("sounds/PacmanWild" + n)).ToList();

			ui.Find("Screens").GetComponent<TALLALOR.PacMan.Screens>().featureScreen = Resources.Load<TALLALOR.PacMan.PacmanFeature>("prefabs/Games/PacMan/PacmanFeature");
		}
	}
}
