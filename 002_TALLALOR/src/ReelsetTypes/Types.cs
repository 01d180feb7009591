/*
 * Serializable data for reel state. Each ReelData keeps its symbols as a ring of ReelSymbol slots,
 * and the startup index picks the ring slot shown in the top visible row; its overlays, permanent
 * and falling symbols live in separate lists. The index methods convert between visible rows, ring
 * slots and the landing position by wrap-around arithmetic. MaterialPool clones template materials
 * and restores a pooled copy's appearance from its template before reuse.
 */
namespace ReelsetTypes {
	using UnityEngine;
	using System;
	using System.Collections.Generic;

	[Serializable]
	public class ReelSymbol {
		public int symbolID = -1;
		public bool fullBright = true;
		public Material material;
		
		public float frameID;
		public bool animated;
		public float animDirection = 1f;
		public bool loopAnimation;
		public bool resetAnimation;
		
		public bool visible = true;
		public float scale = 1f;
		public float targetScale = 1f;
		public float scaleSpeed;
		
		public GameObject PositionOffset;
		public bool OffsetOverlaysOnly;
		public bool AdditiveOffset;
		public Func<int, int, GameObject, bool> UpdateOffset;
		public Dictionary<int, bool> validPaylines = new Dictionary<int, bool>();
	}

	[Serializable]
	public class SymbolOverlay {
		public int overlayID;
		public int symbolID;
		public Material material;

		public bool underlay;
		public bool loop = true;
		public bool popup;

		public float currentFrame;
		public float startFrame;
		public bool animated;
		public float animDirection = 1f;
		public float animationSpeed;
		public bool resetAnimation;

		public bool canDelete = true;
		public bool deleted;

		public float offset;
		public bool clip = true;
		
		public bool triggerAnimEnd;
		public bool triggerFrameChange;
		
		public Vector2 scale = new Vector2(1f, 1f);
		public float rotation;

		public bool spin = true;
		public bool fullBright = true;

		public int fallingID = -1;
		public int renderQueue;
	}

	[Serializable]
	public class PermanentSymbol {
		public int symbolID;
		public int reelSymbol;
		public Material material;
		public bool fullBright;
		public bool visible;
		public bool animated;
		public float frameID;

		public bool onTop;
		public bool overwrite;
	}

	[Serializable]
	public class FallingSymbol {
		public int symbolID;
		public int reelSymbol;
		public Material material;
		public float offset;
		public float delay;
	}

	[Serializable]
	public class ReelData {
		public int id;
		public float spin, offset;
		public eSpinState spinState;

		public List<SymbolOverlay> overlays = new List<SymbolOverlay>();
		public List<PermanentSymbol> permanentSymbols = new List<PermanentSymbol>();
		public List<FallingSymbol> fallingSymbols = new List<FallingSymbol>();

		/// <summary>
		/// Ring index of the symbol in visible row 0; VisibleToReel and ReelToVisible both shift by
		/// it.
		/// </summary>
		public int startup;
		public ReelSymbol[] symbols;
		public int visibleSymbols;

		public int paddingTop;
		public int paddingBottom;

		public Vector3 symbolOffset;
		public Vector3 symbolOffset3D;

		public int Height { get { return symbols.Length; } }

		/// <summary>
		/// Inverse of VisibleToReel. The while loop is needed because C# % keeps the sign of a
		/// negative operand. Example: length 5, startup 3, reelPos 1 gives -2, then 3, so ring slot
		/// 1 shows in row 3. The symbols array must be non-empty.
		/// </summary>
		public int ReelToVisible(int reelPos) {
			reelPos -= startup;
			while(reelPos < 0) reelPos += symbols.Length;
			return reelPos % symbols.Length;
		}

		/// <summary>
		/// Example: length 5, startup 3, visiblePos 3 gives 6 % 5 = 1, matching ReelToVisible(1) =
		/// 3.
		/// </summary>
		public int VisibleToReel(int visiblePos) {
			visiblePos += startup;
			while(visiblePos < 0) visiblePos += symbols.Length;
			return visiblePos % symbols.Length;
		}

		/// <summary>
		/// While spinning, this backs the startup off by the whole spin steps still to go, plus one
		/// more when a fractional offset remains: where the reel will land. In other spin states
		/// the current startup is returned unchanged.
		/// </summary>
		public int TargetStartup() {
			int ret = startup;
			if(spinState == eSpinState.SpinState_Spin) {
				// Example: startup 2, length 5, spin 3.4, offset 0.5 gives 2 - (3 + 1) = -2, which
				// wraps to 3.
				ret -= (int)spin + (offset != 0 ? 1 : 0);
				while(ret < 0) ret += symbols.Length;
				ret %= symbols.Length;
			}
			return ret;
		}

		/// <summary>
		/// Same mapping as VisibleToReel, but measured from where a spinning reel will stop rather
		/// than from its current startup.
		/// </summary>
		public int TargetToReel(int targetPos) {
			targetPos += TargetStartup();
			while(targetPos < 0) targetPos += symbols.Length;
			return targetPos % symbols.Length;
		}

		/// <summary>
		/// Moves startup back by offset and wraps it into range, so any offset, even one larger
		/// than the reel, is valid. Example: length 5, startup 1, offset 3 gives -2, which wraps to
		/// 3.
		/// </summary>
		public void OffsetStartup(int offset) {
			startup -= offset;
			while(startup < 0) startup += symbols.Length;
			startup %= symbols.Length;
		}
	}

	[Serializable]
	public class PaylineBox {
		public int symbolID;
		public Material material;
	}

	[Serializable]
	public class PaylineLine {
		public int id;
		public int source;
		public int destination;
		public Material material;
	}

	public class MaterialPool : PMObjectPool<Material> {
		protected override Material Create(Material source) { return source == null ? null : Material.Instantiate(source); }
		/// <summary>
		/// Returns false and changes nothing when either material is missing; otherwise copies the
		/// template's render queue, color and texture offset and scale onto the pooled copy.
		/// </summary>
		protected override bool Reset(Material source, Material copy) {			
			if(source == null || copy == null) return false;
			copy.renderQueue = source.renderQueue;
			// Guarded because color reads and writes the _Color property, which not every shader
			// declares.
			if(copy.HasProperty("_Color")) copy.color = source.color;
			copy.mainTextureOffset = source.mainTextureOffset;
			copy.mainTextureScale = source.mainTextureScale;
			copy.SetPass(copy.passCount - 1);
			return true;
		}
		protected override void DestroyInstance(Material instance) { Material.Destroy(instance); }
		protected override bool IsNull(Material instance) { return instance == null; }
	}
}
