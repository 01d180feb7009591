using UnityEngine;

namespace Example
{
	/// <summary>
	/// The presentation's part of the scenes: the string table that the lobby loads and the analytics
	/// plug-in whose app version the loading indicator shows; the game's music and reel sounds, and its
	/// symbols' sprite sheets (blank clips and textures).
	/// </summary>
	public static partial class Scenes
	{
		static partial void LobbyPresentation(Transform ui)
		{
			var strings = Node("Strings", ui, typeof(PMStringsLoader)).GetComponent<PMStringsLoader>();
			strings.stringData = Resources.Load<TextAsset>("strings/Strings");
			Node("Analytics", null, typeof(Analytics));
		}

		static partial void GamePresentation(Transform ui, string shortName)
		{
			var gameplay = ui.Find("Gameplay").GetComponent<PMComponent>();
			gameplay.GetType().GetField("gameMusic").SetValue(gameplay, Resources.Load<AudioClip>("sounds/GameMusic"));
			gameplay.GetType().GetField("featureMusic").SetValue(gameplay, Resources.Load<AudioClip>("sounds/FeatureMusic"));

			var reelset = ui.Find("Reels/Reelset").GetComponent<Reelset>();
			var sounds = reelset.GetComponent<SoundHandler>();
			if (sounds != null)
			{
				sounds.landSound = Resources.Load<AudioClip>("sounds/ReelLand");
				for (int i = 0; i < sounds.scatterSounds.Length; i++)
					sounds.scatterSounds[i] = Resources.Load<AudioClip>("sounds/Scatter" + (i + 1));
			}

			for (int i = 0; i < reelset.symbols.SymbolCount; i++)
				reelset.symbols.GetSymbolData(i).material = SpriteSheet(reelset.symbols.GetSymbolData(i).name);
		}

		/// <summary>A symbol's win animation: 16 frames in a 4 by 4 grid of one blank texture.</summary>
		static Material SpriteSheet(string name)
		{
			var material = new Material(Shader.Find("Pokie Magic/Sprite Sheet")) { name = name };
			material.SetFloat("Animated", 1f);
			material.mainTexture = new Texture2D(512, 512) { name = name };
			material.mainTextureScale = new Vector2(0.25f, 0.25f);
			return material;
		}
	}
}
