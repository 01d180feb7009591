/*
 * Maps an integer frame index onto a material's texture, UV offset and UV scale from one of four
 * sources, checked in order: an XML definition of per-frame rectangles, an atlas sprite, a Unity
 * 2D sprite, or a grid sheet spread over up to seven textures (_MainTex, then _MainTex1 to
 * _MainTex6). Setting material, definition, atlas, sprite or _2DSprite reruns UpdateFrameCount and
 * UpdateFrameSize. Those two methods cache the frame total, the running frame totals per texture,
 * the parsed rectangles and the largest frame size. SetCurrentFrame reads these caches along with
 * the template material's textures and float properties.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

[System.Serializable]
public class SpriteSheet {
	
	#region Variables
	
	[SerializeField]
	private Material _material = null;
	
	[SerializeField]
	private TextAsset _definition = null;

	[SerializeField]
	private UIAtlas _atlas = null;

	[SerializeField]
	private UIAtlas.Sprite _sprite = null;

	[SerializeField]
	private UnityEngine.Sprite _2dsprite = null;

	[SerializeField]
	private bool _canAnimate;

	/// <summary>
	/// Total frame count; 1 when the material cannot animate.
	/// </summary>
	[SerializeField]
	private int maxFrames;

	[SerializeField]
	private int frameWidth, frameHeight;
	/// <summary>
	/// Running frame totals per texture slot: entry i counts the frames in slots 0..i. Textures of
	/// 4 and 6 frames give [4, 10, 10, 10, 10, 10, 10].
	/// </summary>
	[SerializeField]
	private List<int> frames = new List<int>();

	/// <summary>
	/// Rectangles parsed from the definition file, indexed by frame number.
	/// </summary>
	[SerializeField]
	private List<Sprite> sprites = new List<Sprite>();

	[System.Serializable]
	private class Sprite {
		public int textureID;
		/// <summary>
		/// Position and size of the stored frame in texture pixels, with y measured from the
		/// bottom; oX to oH describe the frame's untrimmed area.
		/// </summary>
		public float x, y, w, h;
		public float oX, oY, oW, oH;
		public bool rotated;
	}
	
	#endregion
	
	#region Public Methods
	
	public int FrameWidth { get { return frameWidth; } }
	public int FrameHeight { get { return frameHeight; } }

	public void SetCurrentFrame(Material instance, int frameID) {
		if(!instance) return;
		
		if(definition) {
			if(frameID >= sprites.Count || frameID < 0) {
				Debug.LogError("Invalid frame id " + frameID);
				return;
			}
			Sprite frame = sprites[frameID];
			string texName = "_MainTex" + (frame.textureID > 0 ? frame.textureID.ToString() : string.Empty);
			Texture tex = _material.GetTexture(texName);
			float texWidth = tex.width, texHeight = tex.height;
			instance.mainTexture = tex;
			// Pixel rectangles become UV values by dividing by the texture size.
			instance.mainTextureOffset = new Vector2(frame.x/texWidth, frame.y/texHeight);
			instance.mainTextureScale = new Vector2(frame.w/texWidth, frame.h/texHeight);
			// A rotated frame is stored turned by 90 degrees, so w and h swap places in the scale
			// and offset sums. Unrotated example: w 50, h 40, oW 64, oH 64, oX 6, oY 10 gives
			// scaleWidth 0.78125, scaleHeight 0.625, offsetWidth -1/64 and offsetHeight 2/64.
			if(frame.rotated) {
				instance.SetFloat("rotation", 90f);
				float scaleWidth = frame.h/frame.oW, scaleHeight = frame.w/frame.oH;
				instance.SetFloat("scaleWidth", scaleWidth);
				instance.SetFloat("scaleHeight", scaleHeight);

				float offsetWidth = frame.oX + (frame.h-frame.oW) * 0.5f;
				float offsetHeight = (frame.oH - frame.w) * 0.5f - frame.oY;
				instance.SetFloat("offsetWidth", offsetWidth/frame.oW);
				instance.SetFloat("offsetHeight", offsetHeight/frame.oH);
			} else {
				instance.SetFloat("rotation", 0f);
				float scaleWidth = frame.w/frame.oW, scaleHeight = frame.h/frame.oH;
				instance.SetFloat("scaleWidth", scaleWidth);
				instance.SetFloat("scaleHeight", scaleHeight);
				
				float offsetWidth = frame.oX + (frame.w-frame.oW) * 0.5f;
				float offsetHeight = (frame.oH - frame.h) * 0.5f - frame.oY;
				instance.SetFloat("offsetWidth", offsetWidth/frame.oW);
				instance.SetFloat("offsetHeight", offsetHeight/frame.oH);
			}
		}
		// Using UIAtlas
		else if(atlas) {
			// The atlas's own shared material is left untouched.
			if(instance == atlas.spriteMaterial) return;
			instance.mainTexture = atlas.spriteMaterial.mainTexture;
			if(_sprite != null) {
				// The sprite's inner y is flipped into UV space by taking one minus its bottom
				// edge over the texture height.
				instance.mainTextureOffset = new Vector2(sprite.inner.x / instance.mainTexture.width,
						1f - (sprite.inner.y + sprite.inner.height) / instance.mainTexture.height);
				instance.mainTextureScale = new Vector2(sprite.inner.width / instance.mainTexture.width,
						sprite.inner.height / instance.mainTexture.height);
			} else {
				instance.mainTextureOffset = new Vector2(0, 0);
				instance.mainTextureScale = new Vector2(1, 1);
			}
		}
		// Using Unity 2D sprites
		else if(_2dsprite) {
			instance.mainTexture = _2dsprite.texture;
			instance.mainTextureOffset = new Vector2(_2dsprite.rect.xMin / _2dsprite.texture.width, _2dsprite.rect.yMin / _2dsprite.texture.height);
			instance.mainTextureScale = new Vector2(_2dsprite.rect.width / _2dsprite.texture.width, _2dsprite.rect.height / _2dsprite.texture.height);
		}
		// Using sprite sheet
		else {
			// Finds the first texture slot whose running total exceeds frameID, then subtracts the
			// previous total. With frames [4, 10, ...], frame 6 becomes frame 2 of _MainTex1. A
			// frame at or past the last total matches no slot and leaves the instance unchanged,
			// as does any frame when frames holds only [0].
			for(int i = 0; i < frames.Count; ++i) {
				if(frameID < frames[i]) {
					if(i > 0)
						frameID -= frames[i-1];
					
					string texName = "_MainTex" + (i > 0 ? i.ToString() : string.Empty);
					Texture tex = _material.GetTexture(texName);
					float texWidth = tex.width, texHeight = tex.height;
					
					float padX = _material.GetFloat("Padding_X") / texWidth;
					float padY = _material.GetFloat("Padding_Y") / texHeight;
					float offX = _material.GetFloat("Offset_X") / texWidth;
					float offY = _material.GetFloat("Offset_Y") / texHeight;
					
					Vector2 atlasSize = _material.GetTextureScale(texName);
					// Grid columns and rows equal the usable UV span divided by one cell's UV
					// size; a cell scale of 0.25 with no padding or border gives 4.
					int frameX = Mathf.RoundToInt((1f-padX-offX) / atlasSize.x);
					int frameY = Mathf.RoundToInt((1f-padY-offY) / atlasSize.y);
					
					// Rows are counted from the top of the sheet while UV y grows upward, hence
					// the flip. With a 4 by 4 grid, local frame 6 gives column 2 and row 4 - 1 - 1
					// = 2.
					int currentX = frameID % frameX; int currentY = frameY - frameID / frameX - 1;
					Vector2 offset = new Vector2(atlasSize.x, atlasSize.y);
					offset.x *= currentX; offset.y *= currentY;
					offset.x += offX; offset.y += offY;	// add outside border
					instance.mainTexture = tex;
					instance.mainTextureOffset = offset;
					instance.mainTextureScale = _material.GetTextureScale(texName);
					break;
				}
			}
		}
	}
	
	#endregion
	
	#region Properties
	
	/// <summary>
	/// While an atlas is set, the getter returns the atlas material and the setter does nothing.
	/// </summary>
	public Material material {
		get { return _atlas != null ? _atlas.spriteMaterial : _material; }
		set {
			if(_atlas != null) return;
			if(_material == value) return;
			_material = value;
			
			UpdateFrameCount();
			UpdateFrameSize();
		}
	}

	public TextAsset definition {
		get { return _definition; }
		set {
			if(_definition == value) return;
			_definition = value;
			
			UpdateFrameCount();
			UpdateFrameSize();
		}
	}
	
	/// <summary>
	/// A new atlas drops the chosen atlas sprite and any 2D sprite.
	/// </summary>
	public UIAtlas atlas {
		get { return _atlas; }
		set {
			if(_atlas == value) return;
			_atlas = value;
			_sprite = null;
			_2dsprite = null;
			
			UpdateFrameCount();
			UpdateFrameSize();
		}
	}

	public UIAtlas.Sprite sprite {
		get { return _sprite; }
		set {
			if(_sprite == value) return;
			_sprite = value;
			_2dsprite = null;
			
			UpdateFrameCount();
			UpdateFrameSize();
		}
	}

	/// <summary>
	/// A 2D sprite drops the atlas and its sprite, so SetCurrentFrame uses it unless a definition
	/// file is set.
	/// </summary>
	public UnityEngine.Sprite _2DSprite {
		get { return _2dsprite; }
		set {
			if(_2dsprite == value) return;
			_2dsprite = value;
			_atlas = null;
			_sprite = null;

			UpdateFrameCount();
			UpdateFrameSize();
		}
	}

	public bool canAnimate { get { return _canAnimate; } }
	public int MaxFrames { get { return maxFrames; } }
	
	#endregion
	
	#region Private Methods
	
	/// <summary>
	/// Resets to a single static frame.
	/// </summary>
	private void NoAnim() {
		frames.Clear();
		frames.Add(0);
		maxFrames = 1;
		_canAnimate = false;
	}
	
	/// <summary>
	/// Returns 0 when the slot has no texture, so UpdateFrameCount can sum all seven slots no
	/// matter how many are filled.
	/// </summary>
	private int GetFrameCount(string texName) {
		Texture tex = _material.GetTexture(texName);
		if(tex == null) return 0;

		float texWidth = tex.width, texHeight = tex.height;
		float padX = _material.GetFloat("Padding_X") / texWidth;
		float padY = _material.GetFloat("Padding_Y") / texHeight;
		float offX = _material.GetFloat("Offset_X") / texWidth;
		float offY = _material.GetFloat("Offset_Y") / texHeight;
		Vector2 atlasSize = _material.GetTextureScale(texName);
		
		int frameX = Mathf.RoundToInt((1f-padX-offX) / atlasSize.x);
		int frameY = Mathf.RoundToInt((1f-padY-offY) / atlasSize.y);
		
		return frameX * frameY;
	}

	/// <summary>
	/// Makes two passes over the first root element: the first counts frame elements across every
	/// texture element so that sprites can be filled with nulls, and the second parses each frame
	/// into the slot its number names. Setting XmlResolver to null stops external resources from
	/// being fetched while parsing.
	/// </summary>
	private void ProcessDefinitionFile() {
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(definition.text);
		sprites.Clear();

		foreach(XmlNode node in doc.ChildNodes) {
			if(!(node is XmlElement)) continue;
			XmlElement main = node as XmlElement;
			int idx = 0;
			foreach(XmlNode child in main.ChildNodes) {
				if(!(child is XmlElement)) continue;
				foreach(XmlNode childNode in child.ChildNodes) {
					if(!(childNode is XmlElement)) continue;
					++idx;
				}
			}

			sprites.Capacity = idx;
			for(int i = 0; i < idx; ++i)
				sprites.Add(null);

			idx = 0;
			foreach(XmlNode child in main.ChildNodes) {
				if(!(child is XmlElement)) continue;
				// Used to turn the file's top-down y into a bottom-up one; height 512, y 10 and h
				// 40 give 462.
				float textureHeight = float.Parse(child.Attributes["height"].Value);
				int strLength = 0;
				if(child.Attributes["prefix"] != null)
					strLength = child.Attributes["prefix"].Value.Length;

				foreach(XmlNode childNode in child.ChildNodes) {
					if(!(childNode is XmlElement)) continue;
					Sprite newFrame = new Sprite();
					newFrame.textureID = idx;
					// A frame counts as rotated whenever an r attribute is present, whatever its
					// value.
					newFrame.rotated = childNode.Attributes["r"] != null;
					newFrame.w = float.Parse(childNode.Attributes["w"].Value);
					newFrame.h = float.Parse(childNode.Attributes["h"].Value);
					newFrame.x = float.Parse(childNode.Attributes["x"].Value);
					newFrame.y = textureHeight - (float.Parse(childNode.Attributes["y"].Value) + newFrame.h);
				
					// Without trim data, the untrimmed area equals the stored frame, with w and h
					// swapped when the frame is rotated.
					if(childNode.Attributes["oX"] != null) {
						newFrame.oX = float.Parse(childNode.Attributes["oX"].Value);
						newFrame.oY = float.Parse(childNode.Attributes["oY"].Value);
						newFrame.oW = float.Parse(childNode.Attributes["oW"].Value);
						newFrame.oH = float.Parse(childNode.Attributes["oH"].Value);
					} else {
						newFrame.oX = 0f;
						newFrame.oY = 0f;
						newFrame.oW = newFrame.rotated ? newFrame.h : newFrame.w;
						newFrame.oH = newFrame.rotated ? newFrame.w : newFrame.h;
					}

					// The frame number is the name up to its first dot, after the prefix's length
					// is removed; with prefix "run_", the name "run_07.png" becomes 7. A number
					// outside 0..count-1 makes the list indexer throw, and a duplicate number
					// overwrites an earlier frame, leaving a null slot.
					string frameIndex = childNode.Attributes["n"].Value.Split('.')[0];
					if(strLength != 0) frameIndex = frameIndex.Remove(0, strLength);
					int frameID = int.Parse(frameIndex);
					sprites[frameID] = newFrame;
				}
				++idx;
			}
			// Only the first element node, the document root, is read.
			break;
		}

		maxFrames = sprites.Count;
		_canAnimate = maxFrames > 1;
	}

	/// <summary>
	/// For a definition file, the largest untrimmed frame is used, falling back to the stored size
	/// when a trimmed size is 0.
	/// </summary>
	public void UpdateFrameSize() {
		if(_definition) {
			frameWidth = frameHeight = 0;
			foreach(Sprite frame in sprites) {
				frameWidth = (int)Mathf.Max(frame.oW != 0 ? frame.oW : frame.w, frameWidth);
				frameHeight = (int)Mathf.Max(frame.oH != 0 ? frame.oH : frame.h, frameHeight);
			}
		}
		else if(_atlas) {
			if(_sprite == null) {
				frameWidth = frameHeight = 0;
			} else {
				frameWidth = (int)_sprite.inner.width;
				frameHeight = (int)_sprite.inner.height;
			}
		} else if(_2dsprite) {
			frameWidth = (int)_2dsprite.rect.width;
			frameHeight = (int)_2dsprite.rect.height;
		} else if(_material) {
			// One cell's pixel size is the texture size times the UV scale; a 1024 px texture at
			// scale 0.25 gives 256.
			Vector2 scale = _material.GetTextureScale("_MainTex");
			Texture tex = _material.GetTexture("_MainTex");
			frameWidth = tex != null ? (int)(tex.width * scale.x) : 0;
			frameHeight = tex != null ? (int)(tex.height * scale.y) : 0;
		}
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Frames are counted only for the two named shaders with a nonzero Animated property; every
	/// other material, and any atlas source, gets a single frame. Note that frames stays empty when
	/// a definition file is used, since that source reads sprites instead.
	/// </summary>
	public void UpdateFrameCount() {
		if(!_material || (_material.shader.name != "Pokie Magic/Sprite Sheet" &&
		                  _material.shader.name != "Pokie Magic/Animation Sequence" )) {
			NoAnim();
			return;
		}
		if(_material.GetFloat("Animated") == 0) {
			NoAnim();
			return;
		}
		
		frames.Clear();

		if(_definition) {
			ProcessDefinitionFile();
		} else if(_atlas) {
			NoAnim();
		} else {
			maxFrames = GetFrameCount("_MainTex");
			frames.Add(maxFrames);
			// Slots 1 to 6 follow _MainTex, giving seven texture slots in all.
			for(int i = 1; i < 7; ++i) {
				maxFrames += GetFrameCount("_MainTex"+i);
				frames.Add(maxFrames);
			}
			_canAnimate = maxFrames > 1;
		}
	}
	
	/// <summary>
	/// Drops the references the active source does not use: an atlas keeps only itself and its
	/// sprite, while a 2D sprite keeps its material.
	/// </summary>
	public void CleanReferences() {
		if(_atlas != null) {
			_material = null;
			_definition = null;
			_2dsprite = null;
		}
		else if(_2dsprite != null) {
			_definition = null;
			_atlas = null;
		}
	}
	
	#endregion
}
