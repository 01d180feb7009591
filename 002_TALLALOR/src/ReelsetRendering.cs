/*
 * Renders reel symbols every frame: flat symbols through Graphics.DrawMesh with matrices built
 * from reel index, row, symbol size and several offsets, and 3D prefab symbols through a pool of
 * instantiated prefab copies. The pool groups instances by prefab and names each by a "reel,row"
 * key. GetSymbolInstance hands entries out and marks them unavailable, ResetSymbolAvailability
 * marks all of them available again, and PurgeSymbolInstances hides or destroys whatever is still
 * available. A frame's prefab draws therefore belong between those two calls. Clip bands above and
 * below each reel and plain vertical strips are drawn with the same matrix scheme.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReelsetRendering : ReelsetCore {                   
	protected static Vector2 baseScale = new Vector2(1f,1f);
	protected static Vector2 baseOffset = new Vector2(0f,0f);

	/// <summary>
	/// Fraction of a symbol's width left as gap; mesh symbols and SymbolPixelWidth use 1 - reelGap
	/// of the width.
	/// </summary>
	public float reelGap = 0f;

	public float symbolScale = 1.0f;

	public bool doubleSided = false;
	/// <summary>
	/// When true, DrawSymbols draws only the visible rows and skips the border and padding rows
	/// above and below.
	/// </summary>
	public bool visibleOnly = false;

	public Mesh defaultMesh;
	public Mesh defaultMesh2Sides;

	public Material clipMaterial;
	/// <summary>
	/// Pooled copy of clipMaterial, created on first use in DrawClipAreas one render queue slot
	/// below the source.
	/// </summary>
	private Material clipBack;
	/// <summary>
	/// Height of each clip band, in symbol heights.
	/// </summary>
	public float clipScale = 5.0f;
	public float clipOffset = 0f;

	public PMCameraController symbolCameraSetup;
	public Transform camerasContainer;
	public Transform symbolsContainer;
	public Vector2 camerasOffset = new Vector2(0f, 0f);
	/// <summary>
	/// Grid spacing of pooled instance containers: x steps per prefab list and y per entry, e.g.
	/// the second list's third entry sits at (20, 60) plus offsetAdditive.
	/// </summary>
	public Vector2 offsetMultiplier = new Vector2(10f, 20f);
	public Vector2 offsetAdditive = new Vector2(0f, 0f);

	public bool useNoClipLayer = false;
	public LayerMask noClipLayer;

	public bool useAnimLayer = false;
	public LayerMask animLayer;

	public bool useInactiveLayer = false;
	public LayerMask inactiveLayer;

	[System.Serializable]
	private class SymbolInstance {
		public string name;
		public GameObject container;
		public GameObject instance;
		public PMCameraController cameras;
		public bool available;
		public bool locked;
	}

	[System.Serializable]
	private class SymbolInstanceList {
		public GameObject prefab;
		public List<SymbolInstance> list;

		public SymbolInstanceList(GameObject p, List<SymbolInstance> l) {
			prefab = p;
			list = l;
		}
	}

	[SerializeField]
	private List<SymbolInstanceList> symbolInstances = new List<SymbolInstanceList>(); 
	
	/// <summary>
	/// Called on every newly instantiated SymbolController; does nothing at this level.
	/// </summary>
	virtual protected void SetControllerOwner(SymbolController controller) {

	}

	public int SymbolPixelWidth {
		get {
			// Example: reelGap 0.1, symbolWidth 200 and parent x scale 1 give 180 pixels.
			return (int)((1.0f-reelGap)*symbolWidth*transform.parent.localScale.x);
		}
	}
	
	public int SymbolPixelHeight {
		get {
			return (int)(symbolHeight*transform.parent.localScale.y);
		}
	}

	public void ResetSymbolInstances() {
		symbolInstances = new List<SymbolInstanceList> ();
	}

	/// <summary>
	/// Walks reels then rows, taking one locked instance per key until maxInstances are made; with
	/// three rows per reel and the default 10, reels 0 to 2 fill and reel 3 gets row 0. The entries
	/// stay unavailable until ResetSymbolAvailability.
	/// </summary>
	public void PrewarmSymbolInstances(GameObject prefab, Transform instanceContainer, int maxInstances = 10) {
		bool fresh = false;
		int instances = 0;
		for(int r=0; r<reels.Count; r++) {
			for(int s=0; s<reels[r].visibleSymbols; s++) {
				GetSymbolInstance(prefab, instanceContainer, PrefabKey(r,s), out fresh, true);
				instances++;
				if(instances >= maxInstances) {
					return;
				}
			}
		}
	}

	/// <summary>
	/// Looks up the prefab's list, then tries three passes in order: a locked entry with this key,
	/// any entry with this key, then any free unlocked entry; only if all fail is a new instance
	/// built. fresh reports whether the caller gets an instance that must be re-placed or
	/// restarted.
	/// </summary>
	private SymbolInstance GetSymbolInstance(GameObject prefab, Transform instanceContainer, string name, out bool fresh, bool locked = false, bool reset = false) {
		SymbolInstanceList sl = null;
		List<SymbolInstance> l = null;
		foreach (SymbolInstanceList list in symbolInstances) {
			if (list.prefab == prefab) {
				sl = list;
				l = list.list;
				break;
			}
		}
		// The first request for a prefab creates its list.
		if (l == null) {
			Debug.Log ("Instances list doesn't exist " + prefab);
			l = new List<SymbolInstance> ();
			sl = new SymbolInstanceList(prefab, l);
			symbolInstances.Add (sl);
		}
		SymbolInstance res = null;

		fresh = false;
		// A locked request reuses its own locked entry with fresh left false, so a running
		// animation continues.
		if (locked) {
			foreach (SymbolInstance inst in l) {
				if (!inst.available || !inst.locked) {
					continue;
				}
				if (inst.name != name) {
					continue;
				}
				res = inst;
				break;
			}
		}
		if (res == null) {
			// Unlocked callers skip locked entries unless reset is set; a match is fresh when
			// requested locked or when Purge parked it at z -100000.
			foreach (SymbolInstance inst in l) {
				if (!inst.available) {
					continue;
				}
				if (!locked && inst.locked && !reset) {
					continue;
				}
				if (inst.name != name) {
					continue;
				}
				if (locked || (inst.instance != null && inst.instance.transform.localPosition.z == -100000)) {
					fresh = true;
				}
				res = inst;
				break;
			}
		}
		if (res == null) {
			// An entry left from another key is rebound to this one, so it is always fresh.
			foreach (SymbolInstance inst in l) {
				if (!inst.available) {
					continue;
				}
				if (inst.locked) {
					continue;
				}
				fresh = true;
				res = inst;
				break;
			}
		}
		// The new container's position comes from the list's index and the entry's index; cameras
		// come from the controller's cameraSet, else from symbolCameraSetup, else none. reset is
		// cleared because a new instance needs no restart.
		if (res == null) {
			res = new SymbolInstance();
			l.Add (res);
			res.container = new GameObject();
			res.container.transform.parent = instanceContainer ? instanceContainer : (symbolsContainer ? symbolsContainer : transform);
			res.container.transform.localPosition = new Vector3((symbolInstances.IndexOf(sl)+1) * offsetMultiplier.x + offsetAdditive.x, (l.IndexOf(res)+1) * offsetMultiplier.y + offsetAdditive.y);
			res.container.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			res.container.transform.localScale = new Vector3(1f, 1f, 1f);
			res.instance = PMComponent.InstantiatePrefab(prefab, res.container.transform);
			SymbolController sc = res.instance.GetComponent<SymbolController> ();
			if (sc) {
				SetControllerOwner(sc);
			}
			if(sc && sc.cameraSet) {
				res.cameras = PMComponent.InstantiatePrefab(sc.cameraSet, res.container.transform).GetComponent<PMCameraController> ();
				if(camerasContainer != null) {
					res.cameras.transform.parent = camerasContainer;
				}
			} else if(symbolCameraSetup != null) {
				res.cameras = PMComponent.InstantiatePrefab(symbolCameraSetup.gameObject, res.container.transform).GetComponent<PMCameraController> ();
				if(camerasContainer != null) {
					res.cameras.transform.parent = camerasContainer;
				}
			}
			fresh = true;
			reset = false;
		}

		if (res.instance) {
			// Resetting a locked entry restarts its controller's animation when it can reset,
			// otherwise the instance is destroyed and instantiated again.
			if (reset && res.locked) {
				fresh = true;
				SymbolController comp = res.instance.GetComponent<SymbolController> ();
				if (comp && comp.CanReset()) {
					comp.ResetAnimation (true);
				} else {
					PMComponent.SafeDestroy (res.instance);
					res.instance = PMComponent.InstantiatePrefab (prefab, res.container.transform);
					comp = res.instance.GetComponent<SymbolController> ();
					if (comp) {
						SetControllerOwner(comp);
					}
				}
			}
			
			// Fresh instances get the prefab's own local position back, undoing any park at z
			// -100000, plus the reelset's layer and clip cameras.
			if (fresh) {
				res.instance.transform.localPosition = prefab.transform.localPosition;
				PMCore.SetLayerRecursively (res.instance, gameObject.layer);
				if (res.cameras != null) {
					res.cameras.ActivateClipCameras ();
					res.cameras.ResetDepth ();
				}
			}
			res.name = name;
			// The entry stays taken until the next ResetSymbolAvailability.
			res.available = false;
			res.locked = locked;
			res.container.name = "(" + name + ") " + prefab.name;
			res.instance.name = "" + prefab.name;
			if (res.cameras != null) {
				res.cameras.name = "SymbolCameras (" + name + ") ";
			}
		}
		return res;
	}

	protected void ResetSymbolAvailability() {
		foreach(SymbolInstanceList sl in symbolInstances) {
			foreach(SymbolInstance inst in sl.list) {
				inst.available = true;
			}
		}
	}

	/// <summary>
	/// Entries whose instance or container is gone are dropped. Entries left available are hidden
	/// once, and their container is renamed "INACTIVE" so later purges skip them until
	/// GetSymbolInstance renames it on reuse.
	/// </summary>
	protected void PurgeSymbolInstances() {
		foreach(SymbolInstanceList sl in symbolInstances) {
			int k=0;
			bool removed = false;
			while(k < sl.list.Count) {
				SymbolInstance inst = sl.list[k];
				if(!inst.instance || !inst.container) {
					if(inst.container) {
						PMComponent.SafeDestroy(inst.container);
					}
					sl.list.Remove(inst);
					removed = true;
					continue;
				}
				if(inst.available && inst.container.name != "INACTIVE") {
					inst.container.name = "INACTIVE";
					SymbolController comp = inst.instance.GetComponent<SymbolController> ();
					// Locked entries are unlocked and reset when their controller can reset;
					// otherwise the whole container is destroyed.
					if(inst.locked) {
						if(comp && comp.CanReset()) {
							inst.locked = false;
							comp.ResetAnimation(true);
							comp.Hide();
							PMCore.SetLayerRecursively(inst.instance, this.gameObject.layer);
							if(inst.cameras != null) {
								inst.cameras.Hide ();
							}
							k++;
						} else {
							PMComponent.SafeDestroy(inst.container);
							sl.list.Remove(inst);
							removed = true;
						}
					} else {
						if(comp) {
							comp.Hide();
						} else {
							// Without a controller the instance is parked at z -100000, which
							// GetSymbolInstance reads as a reason to mark it fresh.
							inst.instance.transform.localPosition = new Vector3(0, 0, -100000);
						}
						if(inst.cameras != null) {
							inst.cameras.Hide ();
						}
						if(useInactiveLayer) {
							PMCore.SetLayerRecursively (inst.instance, inactiveLayer.value);
						}
						k++;
					}
				} else {
					k++;
				}
			}

			// After removals, containers are placed again with the creation formula so their y
			// spacing follows the new indexes.
			if(removed) {
				float posX = (symbolInstances.IndexOf(sl)+1) * offsetMultiplier.x + offsetAdditive.x;
				for(k=0; k<sl.list.Count; k++) {
					sl.list[k].container.transform.localPosition = new Vector3(posX, (k + 1) * offsetMultiplier.y + offsetAdditive.y);
				}
			}
		}
	}

	private string PrefabKey(int rID, int sID) {
		// Example: reel 2, row 1 gives "2,1".
		return "" + rID + "," + sID;
	}

	protected void Draw3dPrefab(GameObject prefab, Transform instanceContainer, float offset, int rID, int sID, int size, 
	                                          GameObject positionOffset = null, float push = 0.0f, bool additiveOffset = false, bool animated = false, bool reset = false, bool forceNoClip = false) {
		if(prefab != null) {
			ReelsetTypes.ReelData reel = reels[rID];
			string prefabKey = PrefabKey(rID, sID);
			bool fresh = false;
			SymbolInstance instanceRecord = GetSymbolInstance(prefab, instanceContainer, prefabKey, out fresh, animated, reset);
			if(instanceRecord == null || instanceRecord.instance == null) {
				return;
			}
			GameObject instance = instanceRecord.instance;
			// x is the centre of the reel column; rows count down from the top, so with 3 visible
			// rows, row 0, offset 0 and size 1, y is 2.5 symbol heights. Each extra row of size
			// lowers the centre by half a row.
			Vector3 position = new Vector3(rID * symbolWidth + symbolWidth /2, (reel.visibleSymbols-sID-1+offset-(size-1)*0.5f) * symbolHeight + symbolHeight /2, 0);
			position += reel.symbolOffset;
			position += reel.symbolOffset3D;
			if(positionOffset.isValid()) {
				if(additiveOffset) {
					position += positionOffset.transform.localPosition;
				} else {
					position = positionOffset.transform.localPosition;
				}
			}
			position.z += push;
			SymbolController sc = instance.GetComponent<SymbolController>();
			if(sc) {
				sc.rID = rID;
				sc.sID = sID;
			}
			if(instanceRecord.cameras != null) {
				// The camera offset follows the symbol's position in camera steps, plus the
				// controller's cameraOffset scaled by PixelSize.
				instanceRecord.cameras.SetOffset(camerasOffset.x + (position.x-0.5f)*instanceRecord.cameras.horizontalStep + (sc ? sc.cameraOffset.x * instanceRecord.cameras.PixelSize : 0),
				                                camerasOffset.y + (position.y-0.5f)*instanceRecord.cameras.verticalStep * maxVisibleSymbols + (sc ? sc.cameraOffset.y * instanceRecord.cameras.PixelSize : 0));
			}
			// Non-animated instances get a small depth bias by cell index so overlaps sort the
			// same each frame; reel 1, row 2 with maxVisibleSymbols 3 gives 0.0005. Animated
			// instances that are fresh are brought forward 0.01 instead.
			if(!animated && instanceRecord.cameras) {
				instanceRecord.cameras.ResetDepth();
				instanceRecord.cameras.BringForward((rID*maxVisibleSymbols+sID) * 0.0001f);
			}
			if(sc) {
				// Lighting follows the fullBright flag of the strip symbol at this visible row.
				if(reel.symbols[reel.VisibleToReel(sID)].fullBright) {
					sc.LightOn();
				} else {
					sc.LightOff();
				}
			}
			if(animated && fresh && sc) {
				sc.Animate();
				if(instanceRecord.cameras != null) {
					instanceRecord.cameras.BringForward (0.01f);
				}
			}
			bool noclip = false;
			// The no-clip layer is used for fully visible cells on a reel whose spin is below 1,
			// or when forced; layers are reset only when they differ, so the recursive set does
			// not repeat every frame.
			if(useNoClipLayer) {
				if(FullyVisible(rID, sID, size) || forceNoClip) {
					if(reels[rID].spin < 1 || forceNoClip) {
						noclip = true;
						if(instance.layer != noClipLayer.value) {
							PMCore.SetLayerRecursively(instance, noClipLayer.value);
							if(instanceRecord.cameras != null)
								instanceRecord.cameras.ActivateNoClipCameras();
						} 
					}
				}
			} 
			if(!noclip && instance.layer != gameObject.layer) {
				PMCore.SetLayerRecursively(instance, gameObject.layer);
				if(instanceRecord.cameras != null)
					instanceRecord.cameras.ActivateClipCameras();
			}
		}
	}

	protected void DrawSymbolMesh(Mesh mesh, Material material, float offset, int rID, int sID, int layer, int size, Vector2 scaleSymbol, Vector2 moveSymbol, 
	                            GameObject positionOffset = null, float push = 0.0f, bool additiveOffset = false) {
		if(mesh != null && material != null) {
			bool hasDisplacement = material.HasProperty("scaleWidth");
			// Example: reelGap 0, symbolWidth 1, mesh width 2 and scale 1 give scaleX 0.5.
			float scaleX = (1-reelGap) * symbolWidth / mesh.bounds.size.x * scaleSymbol.x;
			float scaleY = size * symbolHeight / mesh.bounds.size.y * scaleSymbol.y;
			Vector3 position = new Vector3(rID * symbolWidth + moveSymbol.x * scaleX, (reels[rID].visibleSymbols-sID-1+offset-(size-1)*0.5f) * symbolHeight + moveSymbol.y * scaleY, 0);
			position += reels[rID].symbolOffset;
			if(positionOffset.isValid()) {
				if(additiveOffset) {
					position += positionOffset.transform.localPosition;
				} else {
					position = positionOffset.transform.localPosition;
					position.x += moveSymbol.x * scaleX;
					position.y += moveSymbol.y * scaleY;
					// With an absolute positionOffset the depth is fixed at -2 * clipOffset before
					// push is added.
					position.z = -2 * clipOffset;
				}
			}
			position.z += push;
			float rotationY = 0;
			// Custom meshes are turned 180 degrees around Y; the two default meshes are not.
			if(mesh != defaultMesh && mesh != defaultMesh2Sides) {
				rotationY = 180;
			}
			Matrix4x4 matrix = Matrix4x4.TRS(position, 
			                           			Quaternion.identity, 
			                           			new Vector3(scaleX, scaleY, 1));
			// symbolOffset is applied unless positionOffset replaces the position outright.
			Matrix4x4 m = transform.localToWorldMatrix * ( positionOffset.isValid() && !additiveOffset ? matrix : symbolOffset * matrix);
			// Materials with a scaleWidth property can shift and scale the quad in local space;
			// the step is skipped when both offsets and both scales are zero.
			if(hasDisplacement) {
				float dw = material.GetFloat("offsetWidth");
				float dh = material.GetFloat("offsetHeight");
				float sw = material.GetFloat("scaleWidth");
				float sh = material.GetFloat("scaleHeight");
				bool hasOffset = dw != 0 || dh != 0;
				bool hasScale = sw != 0 || sh != 0;
				if(hasOffset) {
					Matrix4x4 displacement = Matrix4x4.TRS(new Vector3(dw, dh, 0), 
					                                  Quaternion.identity, 
					                                  new Vector3(sw, sh, 1));
					m *= displacement;
				} else if(hasScale) {
					Matrix4x4 displacement = Matrix4x4.Scale(
						new Vector3(sw, sh, 1));
					m *= displacement;
				}
			}
			float rotation = hasDisplacement ? material.GetFloat("rotation") : 0;
			bool hasRotation = rotationY != 0 || rotation != 0;
			if(hasRotation) {
				Matrix4x4 rotationMatrix = Matrix4x4.TRS(new Vector3(0, 0, 0),
				                                  Quaternion.Euler(new Vector3(0, rotationY, rotation)), 
				                                  new Vector3(1, 1, 1));
				m *= rotationMatrix;
			}
			Graphics.DrawMesh(mesh, m, material, layer);
		}
	}

	private void DrawSymbol(ReelsetTypes.ReelSymbol s, float offset, int rID, int sID, int layer) {
		// Hidden symbols and symbol IDs outside the symbol table draw nothing.
		if(!s.visible || s.symbolID >= symbols.SymbolCount || s.symbolID < 0) {
			return;
		}
		SymbolData sd = symbols.GetSymbolData (s.symbolID);
		if(s.animated && sd.hideWhenAnimated) {
			return;
		}
		if(sd.prefab3d != null) {
				if(s.visible) {
					Draw3dPrefab(sd.prefab3d, sd.prefabContainer, offset, rID, sID, sd.Size, s.OffsetOverlaysOnly ? null : s.PositionOffset, 0.0f, s.AdditiveOffset, s.animated, s.resetAnimation);
				}
				// resetAnimation is consumed by one draw so the restart happens only once.
				s.resetAnimation = false;
		} else {
			if(!s.material) {
				return;
			}
			Mesh m = (sd.mesh != null ? sd.mesh : (doubleSided ? defaultMesh2Sides : defaultMesh));
			DrawSymbolMesh(m, s.material, offset, rID, sID, layer, sd.Size, symbolScale * sd.scale, sd.offset, s.OffsetOverlaysOnly ? null : s.PositionOffset, 0.0f, s.AdditiveOffset);
		}
	}

	protected void DrawSymbols() {
		for(int r=0; r<ReelsCount; r++) {
			ReelsetTypes.ReelData reel = reels[r];
			float offset = 0.5f * (maxVisibleSymbols - reel.visibleSymbols) - reel.offset;
			// One extra row plus border and padding is drawn beyond each end so symbols scrolling
			// in are already rendered.
			int preSymbols = visibleOnly ? 0 : (1 + border + borderTop + reel.paddingTop);
			int postSymbols = visibleOnly ? 0 : (1 + border + borderBottom + reel.paddingBottom);
			int s = -preSymbols;
			while(s <  reel.visibleSymbols + postSymbols) {
				ReelsetTypes.ReelSymbol rs = reel.symbols[reel.VisibleToReel(s)];
				SymbolData sd = symbols.GetSymbolData(rs.symbolID);
				if(sd == null) {
					s++;
					continue;
				}
				int sp = s;
				int size = sd.Size;
				ReelsetTypes.ReelSymbol rp;
				// A hidden cell of a tall symbol walks upward over cells with the same ID to its
				// visible head; if another ID appears first, the cell is skipped. Example: a size
				// 3 symbol whose head sits above the first drawn row is still drawn from its head,
				// and s then jumps past all its rows.
				while(!rs.visible && size > 1) {
					sp--;
					rp = reel.symbols[reel.VisibleToReel(sp)];
					if(rp.symbolID != rs.symbolID) {
						rs = null;
						break;
					}
					rs = rp;
					size--;
				}
				if(rs == null) {
					s++;
					continue;
				}
				size = sd.Size;
				s = sp;
				if(rs.visible) {
					// The no-clip layer is used only for fully visible symbols that are animated
					// or on a reel whose spin is below 1.
					DrawSymbol(rs, offset, r, s, (useNoClipLayer && (rs.animated || reel.spin < 1) && FullyVisible(r, s, size)) ? noClipLayer.value : gameObject.layer);
				}
				s += size;
			}
		}
	}

	/// <summary>
	/// Draws masking bands above and below each reel with clipBack, at depth -moffset and shifted
	/// vertically by a term that grows with moffset.
	/// </summary>
	protected void DrawClipAreas(float moffset) {
		if(clipBack == null && clipMaterial != null) {
			clipBack = materialPool.Get(clipMaterial);
			clipBack.renderQueue = clipMaterial.renderQueue - 1;
		}
		if(clipBack == null) {
			return;
		}
		Mesh mesh = defaultMesh2Sides;
		if(mesh == null) {
			return;
		}
		float scaleX =  (symbolWidth) / mesh.bounds.size.x;
		float scaleY =  (symbolHeight) / mesh.bounds.size.y;

		Matrix4x4 moveDown = Matrix4x4.TRS(new Vector3(0, -moffset*(1f/768f)*Mathf.Tan(30 * Mathf.Deg2Rad), 0), 
		                                   Quaternion.identity, 
		                                   new Vector3(1, 1, 1));		
		Matrix4x4 moveUp = Matrix4x4.TRS(new Vector3(0, moffset*(1f/768f)*Mathf.Tan(30 * Mathf.Deg2Rad), 0), 
		                                   Quaternion.identity, 
		                                   new Vector3(1, 1, 1));
		for(int r=0; r<ReelsCount; r++) {
			ReelsetTypes.ReelData reel = reels[r];
			int rvisible = reel.visibleSymbols;
			float offset = 0.5f * (maxVisibleSymbols - rvisible) + reel.symbolOffset.y / symbolHeight;
			Matrix4x4 matrix;
			// The first and last reels get double-width bands shifted half a symbol outward so the
			// masks reach past the outer edges.
			float scaleXB = (r==0 || r==ReelsCount-1) ? (2.0f*scaleX) : scaleX;
			float symbolXOffset = r * symbolWidth + reel.symbolOffset.x;
			if(r==0) {
				symbolXOffset -= 0.5f * symbolWidth;
			}
			if(r==ReelsCount-1) {
				symbolXOffset += 0.5f * symbolWidth;
			}
			// Example: offset 0, 3 visible rows, no borders and clipScale 5 put the top band's
			// centre at 5 symbol heights.
			matrix = Matrix4x4.TRS(new Vector3(symbolXOffset, (offset+rvisible+border+borderTop-0.5f+clipScale*0.5f) * symbolHeight, -moffset), 
			                       Quaternion.identity, 
			                       new Vector3(scaleXB, scaleY*clipScale, 1));
			Graphics.DrawMesh(mesh, transform.localToWorldMatrix * moveUp * symbolOffset * matrix, clipBack, gameObject.layer);
			matrix = Matrix4x4.TRS(new Vector3(symbolXOffset, (offset-border-borderBottom-0.5f-clipScale*0.5f) * symbolHeight, -moffset), 
			                       Quaternion.identity, 
			                       new Vector3(scaleXB, scaleY*clipScale, 1));
			Graphics.DrawMesh(mesh, transform.localToWorldMatrix * moveDown * symbolOffset * matrix,   clipBack, gameObject.layer);
			// Double-sided reelsets get the same bands again at +moffset depth.
			if(doubleSided) {
				matrix = Matrix4x4.TRS(new Vector3(symbolXOffset, (offset+rvisible+border+borderTop-0.5f+clipScale*0.5f) * symbolHeight, moffset), 
				                       Quaternion.identity,
				                       new Vector3(scaleXB, scaleY*clipScale, 1));
				Graphics.DrawMesh(mesh, transform.localToWorldMatrix * moveUp * symbolOffset * matrix, clipBack, gameObject.layer);
				matrix = Matrix4x4.TRS(new Vector3(symbolXOffset, (offset-border-borderBottom-0.5f-clipScale*0.5f) * symbolHeight, moffset),
				                       Quaternion.identity,
				                       new Vector3(scaleXB, scaleY*clipScale, 1));
				Graphics.DrawMesh(mesh, transform.localToWorldMatrix * moveDown * symbolOffset * matrix,   clipBack, gameObject.layer);
			}
		}
	}
	/// <summary>
	/// Draws a vertical strip width units wide in x scale, half a symbol left of reel rID's column
	/// and visible rows tall.
	/// </summary>
	protected void DrawStrip(Mesh mesh, Material m, float width, int rID, int visible, int layer) {
		float scaleY = visible * symbolHeight / mesh.bounds.size.y;
		Matrix4x4 matrix = Matrix4x4.TRS(new Vector3((rID-0.5f)* symbolWidth, 0.5f * symbolHeight * (visible-1), 0), 
		                                 Quaternion.identity, 
		                                 new Vector3(width, scaleY, 1));
		Graphics.DrawMesh(mesh, transform.localToWorldMatrix * symbolOffset * matrix, m, layer);
	}
}
