using UnityEngine;

public class ReelsetPermanentSymbols : ReelsetOverlays   {
	public void StorePermanentSymbol(int reelID, int symbolID, bool animated, bool ontop, bool fromtarget = false, bool overwrite = true) {
		// A reelID at or beyond ReelsCount, or a row at or beyond the reel's visible count, makes
		// the call do nothing.
		if (reelID < ReelsCount && symbolID < reels [reelID].visibleSymbols) {
			ReelsetTypes.ReelData reel = reels[reelID];
			// An already stored row is refreshed in place instead of duplicated; only its symbol
			// and material change, while its earlier animated, onTop, overwrite, visible and
			// fullBright values are kept.
			for(int i=0; i<reel.permanentSymbols.Count; i++) {
				ReelsetTypes.PermanentSymbol stored = reel.permanentSymbols[i];
				if(symbolID == stored.symbolID) {
					// fromtarget chooses which mapping turns the row into a strip index:
					// TargetToReel or VisibleToReel.
					ReelsetTypes.ReelSymbol reelSymbol = fromtarget ? reel.symbols[reel.TargetToReel(symbolID)] : reel.symbols[reel.VisibleToReel(symbolID)];
					stored.reelSymbol = reelSymbol.symbolID;
					SymbolData sd = symbols.GetSymbolData(reelSymbol.symbolID);
					// Release before Get so the pooled copy of the old material is returned,
					// not leaked, when the row changes symbol; a 3D prefab symbol holds none.
					materialPool.Release(stored.material);
					stored.material = null;
					if(!sd.prefab3d) {
						stored.material = materialPool.Get(reelSymbol.material);
						if(stored.material != null) {
							// The pooled copy is nudged two queue slots from its source, e.g. 3000
							// becomes 3002 when on top and 2998 otherwise.
							stored.material.renderQueue += stored.onTop ? 2 : -2;
						}
					}
					return;
				}
			}
			ReelsetTypes.PermanentSymbol p = new ReelsetTypes.PermanentSymbol();
			int sID = fromtarget ? reel.TargetToReel(symbolID) : reel.VisibleToReel(symbolID);
			ReelsetTypes.ReelSymbol rs = reel.symbols[sID];
			p.symbolID = symbolID;
			p.reelSymbol = rs.symbolID;
			p.fullBright = rs.fullBright;
			p.visible = rs.visible;
			// A request to animate is dropped when the symbol's animation data cannot animate, so
			// UpdatePermanentSymbols skips it.
			p.animated = animated && symbols.GetSymbolData(p.reelSymbol).animation.canAnimate;
			// frameID is a float so fractional animSpeed steps accumulate between frames.
			p.frameID = 0f;
			p.onTop = ontop;
			p.overwrite = overwrite;
			SymbolData symboldata = symbols.GetSymbolData (rs.symbolID);
			if(!symboldata.prefab3d) {
				p.material = materialPool.Get(rs.material);
				if(p.material != null) {
					p.material.renderQueue += p.onTop ? 2 : -2;
				}
			}
			reels[reelID].permanentSymbols.Add(p);
		}
	}

	public void DeleteAllPermanentSymbols() {
		foreach(ReelsetTypes.ReelData reel in reels) {
			foreach(ReelsetTypes.PermanentSymbol p in reel.permanentSymbols) {
				SymbolData sd = symbols.GetSymbolData(p.reelSymbol);
				if(sd.prefab3d) {
					continue;
				}
				if(p.material) {
					materialPool.Release(p.material);
				}
			}
			reel.permanentSymbols.Clear();
		}
	}

	public void PlacePermanentSymbols() {
		foreach(ReelsetTypes.ReelData reel in reels) {
			foreach(ReelsetTypes.PermanentSymbol p in reel.permanentSymbols) {
				// Entries stored with overwrite false are still drawn by DrawPermanentSymbols but
				// never written into the strip.
				if(!p.overwrite) {
					continue;
				}
				// Placement always maps through TargetToReel, whichever mapping was used when the
				// entry was stored.
				int sID = reel.TargetToReel(p.symbolID);
				ReelsetTypes.ReelSymbol rs = reel.symbols[sID];
				rs.symbolID = p.reelSymbol;
				rs.visible = p.visible;
				SymbolData symboldata = symbols.GetSymbolData(rs.symbolID);
				if(symboldata.prefab3d) {
					continue;
				}
				// The strip cell gets a fresh copy of the symbol's base material rather than the
				// entry's copy, after its old one is returned.
				materialPool.Release(rs.material);
				rs.material = materialPool.Get(symboldata.material);
				if(rs.material != null) {
					rs.material.name = reel.id + ", " + p.symbolID + ", " + symboldata.name;
					symboldata.animation.SetCurrentFrame(rs.material, 0);
					rs.material.renderQueue += symboldata.depth;
				}
				// Spinning overlays are keyed by strip index and the others by visible row, so
				// each overlay is compared with the key of its own kind before being flagged
				// deleted.
				foreach(ReelsetTypes.SymbolOverlay so in reel.overlays) {
					if(so.symbolID == ( so.spin ? sID : p.symbolID)) {
						so.deleted = true;
					}
				}
				// Each overlay definition bound to this symbol with AutoGenerate gets a new
				// spinning overlay keyed by strip index; underlays sort one queue slot below the
				// definition's depth and the others one above.
				for (int j=0; j<overlays.OverlayCount; j++) {
					OverlayData od = overlays.GetOverlayData (j);
					if (od.SymbolID == p.reelSymbol && od.AutoGenerate) {
						ReelsetTypes.SymbolOverlay overlay = new ReelsetTypes.SymbolOverlay();
						if(od.material) {
							overlay.material = materialPool.Get(od.material);
							overlay.material.renderQueue += od.depth + (od.underlay ? -1 : 1);
							overlay.renderQueue = overlay.material.renderQueue;
							od.animation.SetCurrentFrame(overlay.material, 0);
						} else {
							overlay.material = null;
						}
						overlay.overlayID = j;
						overlay.symbolID = sID;
						overlay.underlay = od.underlay;
						overlay.popup = od.popup;
						overlay.animationSpeed = od.animSpeed;
						overlay.triggerAnimEnd = true;
						overlay.spin = true;
						overlay.fullBright = true;
						overlay.clip = false;
						reel.overlays.Add (overlay);
					}
				}
			}
		}
	}

	/// <summary>
	/// When true, drawn permanent symbols follow the reel's scroll offset; when false they stay at
	/// their rows.
	/// </summary>
	public bool spinPermanentSymbols = true;
	protected void UpdatePermanentSymbols() {
		foreach(ReelsetTypes.ReelData reel in reels) {
			foreach(ReelsetTypes.PermanentSymbol p in reel.permanentSymbols) {
				if(!p.animated) {
					continue;
				}
				SymbolData sd = symbols.GetSymbolData (p.reelSymbol);
				if(sd.prefab3d) {
					continue;
				}
				// The frame advances by animSpeed per call and is wrapped with PMCore.FMOD against
				// MaxFrames before truncation to an integer frame.
				p.frameID += sd.animSpeed;
				p.frameID = PMCore.FMOD(p.frameID, sd.animation.MaxFrames);
				sd.animation.SetCurrentFrame(p.material, (int)p.frameID);
			}
		}
	}

	protected void DrawPermanentSymbols() {
		foreach(ReelsetTypes.ReelData reel in reels) {
			// Shorter reels are centred: with maxVisibleSymbols 5 and 3 visible rows the shift is
			// 1.0 row, minus reel.offset when spinPermanentSymbols is set.
			float offset = 0.5f * (maxVisibleSymbols - reel.visibleSymbols) - (spinPermanentSymbols ? reel.offset : 0f);
			foreach(ReelsetTypes.PermanentSymbol p in reel.permanentSymbols) {
				if(!p.visible) {
					continue;
				}
				SymbolData sd = symbols.GetSymbolData (p.reelSymbol);
				if(sd.prefab3d) {
					Draw3dPrefab(sd.prefab3d, sd.prefabContainer, offset, reel.id, p.symbolID, sd.Size);
				} else {
					Mesh m = sd.mesh != null ? sd.mesh : (doubleSided ? defaultMesh2Sides : defaultMesh);
					// The no-clip layer is used only for on-top entries on a reel whose offset is
					// exactly zero.
					DrawSymbolMesh (m, p.material, offset, reel.id, p.symbolID, (useNoClipLayer && p.onTop && reel.offset == 0) ? noClipLayer.value : gameObject.layer, sd.Size, symbolScale * sd.scale, sd.offset);
				}
			}
		}
	}
}
