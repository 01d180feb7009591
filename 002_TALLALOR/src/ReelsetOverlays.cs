/*
 * Keeps a list of overlay sprites on each reel, drawn above or below the symbols. Callers add,
 * edit, query and delete overlays, overlays are generated for visible symbols from linked overlay
 * data, their animations and tints are advanced, and they are drawn with Graphics.DrawMesh or as
 * 3D prefabs. Deletion has two steps: overlays are first flagged deleted, then PurgeOverlays
 * returns their pooled materials and removes them, and repopulation can reuse a flagged overlay
 * with the same data index before purging. The overlayID parameters of the public methods are
 * positions in a reel's overlays list, and these shift whenever a purge removes entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ReelsetOverlays : ReelsetRendering
{
  /// <summary>
  /// Set by every deletion path and cleared by the parameterless PurgeOverlays, so that method can
  /// skip all reels when nothing was flagged.
  /// </summary>
  bool purgeRequired = false;
  /// <summary>
  /// Maps a symbol ID to the overlay data indices generated automatically for it, in ascending
  /// order; UpdateOverlayLinks rebuilds it.
  /// </summary>
  Dictionary<int,List<int>> overlayLinks = new Dictionary<int, List<int>>();

  /// <summary>
  /// Underlays qualify only when they are popups; otherwise the no-clip layer is used when clipping
  /// is off, when the symbol has a position offset object, or when the whole overlay is visible
  /// while it is animated or the reel's spin is below 1.
  /// </summary>
  bool UseNoClipLayer(ReelsetTypes.SymbolOverlay o,ReelsetTypes.ReelData reel)
  {
    return useNoClipLayer&&(!o.clip||reel.symbols[o.symbolID].PositionOffset.isValid()||
      ((o.animated||reel.spin<1f)&&FullyVisible(reel.id,GetOverlayLocation(reel.id,o),OverlayToSymbol(o).Size)))
      &&(!o.underlay||o.popup);
  }

  /// <summary>
  /// Data with no symbol (SymbolID below 0) is treated as one row tall for the visibility test.
  /// </summary>
  bool UseAnimLayer(ReelsetTypes.SymbolOverlay o,ReelsetTypes.ReelData reel)
  {
    return useAnimLayer&&(!o.underlay||o.popup)&&o.animated&&FullyVisible(reel.id,GetOverlayLocation(reel.id,o),
      overlays.GetOverlayData(o.overlayID).SymbolID<0?1:OverlayToSymbol(o).Size);
  }

  /// <summary>
  /// Looks up the symbol linked to the overlay's data, whose Size is used for the visibility tests.
  /// </summary>
  SymbolData OverlayToSymbol(ReelsetTypes.SymbolOverlay overlay)
  {
    return symbols.GetSymbolData(overlays.GetOverlayData(overlay.overlayID).SymbolID);
  }

  //Render overlays
  public void AddOverlay(int reelID,int symbolID,int overlayID,bool clip,bool loop,float startFrame,bool spin,float offset,float scale,
    bool canDelete,bool triggerAnimEnd,bool triggerFrameChange,bool animated)
  {
    // An out-of-range reel or row returns without adding anything.
    if(reelID>=ReelsCount||symbolID>=reels[reelID].Height) return;
    OverlayData data = overlays.GetOverlayData(overlayID);
    if(data==null) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    ReelsetTypes.SymbolOverlay overlay = new ReelsetTypes.SymbolOverlay();
    // With spin, the visible row is stored as a reel index so the overlay scrolls with the reel;
    // without it, the overlay stays on the visible row.
    overlay.symbolID = spin?reelData.VisibleToReel(symbolID):symbolID;
    overlay.overlayID = overlayID;
    overlay.clip = clip;
    overlay.loop = loop;
    // Both fields start at startFrame, which is also the lower bound used when the animation loops
    // or clamps.
    overlay.currentFrame = overlay.startFrame = startFrame;
    overlay.spin = spin;
    overlay.underlay = data.underlay;
    overlay.popup = data.popup;
    overlay.offset = offset;
    overlay.scale = new Vector2(scale,scale);
    overlay.canDelete = canDelete;
    overlay.triggerAnimEnd = triggerAnimEnd;
    overlay.triggerFrameChange = triggerFrameChange;
    overlay.animationSpeed = data.animSpeed;
    overlay.animated = animated;
    if(data.material)
    {
      // The pooled material's queue is raised by depth, minus 1 for underlays and plus 1
      // otherwise. For example, a queue of 3000 with depth 2 gives 3003 for an overlay and 3001
      // for an underlay. The result is stored so DrawOverlay can derive the per-frame queue from
      // it.
      overlay.material = materialPool.Get(data.material);
      overlay.material.renderQueue += data.depth+(data.underlay?-1:1);
      overlay.renderQueue = overlay.material.renderQueue;
      data.animation.SetCurrentFrame(overlay.material,(int)overlay.currentFrame); //cull outdated frames
    }
    else overlay.material = null;
    // Appended, so the new overlay's index is the previous Count.
    reelData.overlays.Add(overlay);
  }
  public void SetOverlay(int reelID,int overlayID,int sourceID)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    ReelsetTypes.SymbolOverlay overlay = reelData.overlays[overlayID];
    OverlayData data = overlays.GetOverlayData(sourceID);
    if(data==null) return;
    // Switches an existing overlay to other data. The old material goes back to the pool before a
    // new one is taken, and the material is set to frame 0 while currentFrame is left unchanged.
    overlay.overlayID = sourceID;
    overlay.underlay = data.underlay;
    overlay.popup = data.popup;
    overlay.animationSpeed = data.animSpeed;
    // Every loop mode except play-once makes the overlay loop.
    overlay.loop = data.loop!=OverlayData.AnimationLoop.Anim_PlayOnce;
    materialPool.Release(overlay.material);
    if(data.material)
    {
      overlay.material = materialPool.Get(data.material);
      overlay.material.renderQueue += data.depth+(data.underlay?-1:1);
      overlay.renderQueue = overlay.material.renderQueue;
      data.animation.SetCurrentFrame(overlay.material,0);
    }
    else overlay.material = null;
  }
  public void SetOverlayLocation(int reelID,int overlayID,int symbolID)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    // Converted using the overlay's own spin flag, the same way AddOverlay does it.
    reelData.overlays[overlayID].symbolID = reelData.overlays[overlayID].spin?reelData.VisibleToReel(symbolID):symbolID;
  }
  public void SetOverlayRotation(int reelID,int overlayID,float rotation)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    reelData.overlays[overlayID].rotation = rotation;
  }
  public void SetOverlayScale(int reelID,int overlayID,Vector2 scale)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    reelData.overlays[overlayID].scale = scale;
  }
  public void SetOverlayAnimationFrame(int reelID,int overlayID,float frame)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    reelData.overlays[overlayID].currentFrame = frame;
  }
  public void SetOverlayAnimationSpeed(int reelID,int overlayID,float speed)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    reelData.overlays[overlayID].animationSpeed = speed;
    // A speed of zero also stops the animation; any other speed turns it on.
    reelData.overlays[overlayID].animated = speed!=0f;
  }
  public void SetOverlayOffset(int reelID,int overlayID,float offset)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    reelData.overlays[overlayID].offset = offset;
  }
  public void SetOverlayClip(int reelID,int overlayID,bool clip)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    reelData.overlays[overlayID].clip = clip;
  }
  public void SetOverlayTriggerFrameChange(int reelID,int overlayID,bool trigger)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    reelData.overlays[overlayID].triggerFrameChange = trigger;
  }
  public void SetOverlayStartFrame(int reelID,int overlayID,float startFrame)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    reelData.overlays[overlayID].startFrame = startFrame;
  }

  public int GetOverlay(int reelID,int overlayID)
  {
    // Out-of-range indices return 0, the same value as data index 0.
    if(reelID>=ReelsCount) return 0;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return 0;
    return reelData.overlays[overlayID].overlayID;
  }
  public float GetOverlayAnimationFrame(int reelID,int overlayID)
  {
    if(reelID>=ReelsCount) return 0f;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return 0f;
    return reelData.overlays[overlayID].currentFrame;
  }
  public float GetOverlayAnimationSpeed(int reelID,int overlayID)
  {
    if(reelID>=ReelsCount) return 0f;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return 0f;
    return reelData.overlays[overlayID].animationSpeed;
  }
  public float GetOverlayOffset(int reelID,int overlayID)
  {
    if(reelID>=ReelsCount) return 0f;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return 0f;
    return reelData.overlays[overlayID].offset;
  }
  public Vector2 GetOverlayScale(int reelID,int overlayID)
  {
    // Out-of-range indices return unit scale, not zero.
    if(reelID>=ReelsCount) return new Vector2(1f,1f);
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return new Vector2(1f,1f);
    return reelData.overlays[overlayID].scale;
  }

  int GetOverlayLocation(int reelID,ReelsetTypes.SymbolOverlay overlay)
  {
    ReelsetTypes.ReelData data = reels[reelID];
    // Converts a stored reel index back to a visible row when spin is set.
    return overlay.spin?data.ReelToVisible(overlay.symbolID):overlay.symbolID;
  }
  public int GetOverlayLocation(int reelID,int overlayID)
  {
    if(reelID>=ReelsCount) return -1;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return -1;
    // Returns -1 both for out-of-range indices and for overlays flagged deleted.
    return reelData.overlays[overlayID].deleted?-1:GetOverlayLocation(reelID,reelData.overlays[overlayID]);
  }

  public int GetOverlayCount(int reelID)
  {
    if(reelID>=ReelsCount) return 0;
    return reels[reelID].overlays.Count;
  }

  public bool CanDeleteOverlay(int reelID,int overlayID)
  {
    if(reelID>=ReelsCount) return false;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return false;
    // A flagged overlay never reports that it can be deleted.
    return reelData.overlays[overlayID].deleted?false:reelData.overlays[overlayID].canDelete;
  }

  public void SetCanDeleteOverlay(int reelID,int overlayID,bool canDelete)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    // Flagged overlays are left untouched.
    if(reelData.overlays[overlayID].deleted) return;
    reelData.overlays[overlayID].canDelete = canDelete;
  }

  public void PopulateWithOverlays(bool deleteAll=false)
  {
    foreach(ReelsetTypes.ReelData data in reels) PopulateWithOverlays(data,deleteAll);
  }

  void UpdateOverlayLinks()
  {
    // The map is rebuilt only when the link data is dirty or the map is empty, so a set with no
    // qualifying data rebuilds on every call.
    if(!overlays.dirtyLinks&&overlayLinks.Count>0) return;
    overlayLinks = new Dictionary<int, List<int>>();
    int count = overlays.OverlayCount;
    for(int i=0;i<count;++i)
    {
      OverlayData overlay = overlays.GetOverlayData(i);
      // Groups data by symbol. For example, data 2 and 5 both linked to symbol 7 give {7: [2, 5]}.
      if(overlay.SymbolID>=0&&overlay.AutoGenerate)
      {
        List<int> links = null;
        if(!overlayLinks.ContainsKey(overlay.SymbolID))
        {
          links = new List<int>();
          overlayLinks.Add(overlay.SymbolID,links);
        }
        else links = overlayLinks[overlay.SymbolID];
        links.Add(i);
      }
    }
    overlays.dirtyLinks = false;
  }

  void InitOverlay(ReelsetTypes.SymbolOverlay overlay,int overlayID, OverlayData data)
  {
    // Prepares a newly created automatic overlay; fields not set here keep their initial values,
    // and triggerAnimEnd is always on.
    if(data.material)
    {
      overlay.material = materialPool.Get(data.material);
      overlay.material.renderQueue += data.depth+(data.underlay?-1:1);
      overlay.renderQueue = overlay.material.renderQueue;
    }
    else overlay.material = null;
    overlay.overlayID = overlayID;
    overlay.underlay = data.underlay;
    overlay.popup = data.popup;
    overlay.triggerAnimEnd = true;
    if(overlay.material) data.animation.SetCurrentFrame(overlay.material,0); //cull outdated frames
  }

  void ResetOverlay(ReelsetTypes.SymbolOverlay overlay, OverlayData data)
  {
    // The material frame is pushed only when the frame actually changes.
    if(overlay.currentFrame!=0f)
    {
      overlay.currentFrame = 0f;
      if(overlay.material) data.animation.SetCurrentFrame(overlay.material,0);
    }
    // Restores a reused automatic overlay to the settings an automatic overlay expects, including
    // spin, clipping, deletability and unit scale.
    overlay.startFrame = 0f;
    overlay.loop = true;
    overlay.animDirection = 1f;
    overlay.animated = false;
    overlay.resetAnimation = false;
    overlay.canDelete = true;
    overlay.clip = true;
    overlay.spin = true;
    overlay.fullBright = true;
    overlay.fallingID = -1;
    overlay.scale = new Vector2(1f,1f);
    overlay.offset = 0f;
  }

  protected override void CustomPopulateReel(ReelsetTypes.ReelData data,bool reset)
  {
    // Repopulating a reel rebuilds its automatic overlays, and a reset discards the old ones
    // instead of reusing them.
    PopulateWithOverlays(data,reset);
  }

  //Populates the module with overlays
  protected void PopulateWithOverlays(ReelsetTypes.ReelData data,bool deleteAll)
  {
    // When the overlays object is not set, UpdateLinks runs first.
    if(!overlays) UpdateLinks();
    // Only deletable overlays are flagged; the others survive repopulation.
    DeleteAllOverlays(data);
    // With deleteAll, flagged overlays are removed at once, so nothing is reused and every
    // automatic overlay gets a fresh material.
    if(deleteAll) PurgeOverlays(data);
    UpdateOverlayLinks();
    // Taken before any are added, so the reuse search looks only at overlays that existed before
    // this pass.
    int nOverlays = data.overlays.Count;
    for(int i=0;i<data.Height;++i)
    {
      // Only visible rows get automatic overlays.
      if(!data.symbols[i].visible) continue;
      int symbolID = data.symbols[i].symbolID;
      if(overlayLinks.ContainsKey(symbolID))
      {
        List<int> links = overlayLinks[symbolID];
        int nLinks = links.Count;
        for(int l=0;l<nLinks;++l)
        {
          int overlayID = links[l];
          OverlayData autoOverlay = overlays.GetOverlayData(overlayID);
          ReelsetTypes.SymbolOverlay overlay = null;
          // Reuses the first flagged overlay with the same data index. Clearing its flag stops it
          // being reused twice. A non-deletable overlay is never flagged, so a new one is added
          // next to it.
          if(!deleteAll) for(int j=0;j<nOverlays;++j)
          {
            ReelsetTypes.SymbolOverlay cached = data.overlays[j];
            if(cached.deleted&&cached.overlayID==overlayID)
            {
              overlay = cached;
              overlay.deleted = false;
              break;
            }
          }
          if(overlay==null)
          {
            //symbol found, add overlay
            overlay = new ReelsetTypes.SymbolOverlay();
            data.overlays.Add(overlay);
            InitOverlay(overlay,overlayID,autoOverlay);
          }
          else ResetOverlay(overlay,autoOverlay);
          overlay.animationSpeed = autoOverlay.animSpeed;
          // i is a reel row index, which fits overlays that spin and store reel-space rows.
          overlay.symbolID = i;
        }
      }
    }
    // Flagged overlays that were not reused are now released and removed.
    if(!deleteAll) PurgeOverlays(data);
  }

  //Delete overlays
  public void DeleteOverlay(int reelID,int overlayID)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    if(overlayID>=reelData.overlays.Count) return;
    // Only flags the overlay, so list indices stay valid until the next purge.
    reels[reelID].overlays[overlayID].deleted = true;
    purgeRequired = true;
  }

  /// <summary>
  /// allOverlays false flags the first deletable overlay on the row and returns; true flags every
  /// overlay on the row, even non-deletable ones.
  /// </summary>
  public void DeleteOverlay(int reelID,int symbolID,bool allOverlays)
  {
    if(reelID>=ReelsCount) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    for(int i=0;i<reelData.overlays.Count;++i)
    {
      ReelsetTypes.SymbolOverlay overlay = reelData.overlays[i];
      if(!overlay.canDelete&&!allOverlays) continue;
      // The row is converted into each overlay's own space before comparing.
      if(overlay.symbolID==(overlay.spin?reelData.VisibleToReel(symbolID):symbolID)&&!overlay.deleted)
      {
        overlay.deleted = true;
        purgeRequired = true;
        if(!allOverlays) return;
      }
    }
  }

  void DeleteAllOverlays(ReelsetTypes.ReelData data)
  {
    foreach(ReelsetTypes.SymbolOverlay overlay in data.overlays)
    {
      if(overlay.canDelete)
      {
        overlay.deleted = true;
        purgeRequired = true;
      }
    }
  }

  public void DeleteAllOverlays()
  {
    foreach(ReelsetTypes.ReelData data in reels) DeleteAllOverlays(data);
  }

  protected void PurgeOverlays(ReelsetTypes.ReelData data)
  {
    // After RemoveAt, the next overlay shifts into slot i, so i is decremented to check it too.
    // Each removed overlay's material goes back to the pool.
    for(int i=0;i<data.overlays.Count;++i) if(data.overlays[i].deleted)
    {
      ReelsetTypes.SymbolOverlay overlay = data.overlays[i];
      materialPool.Release(overlay.material);
      data.overlays.RemoveAt(i);
      --i;
    }
  }

  protected void PurgeOverlays()
  {
    // Does nothing unless some delete call flagged an overlay since the last purge.
    if(!purgeRequired) return;
    foreach(ReelsetTypes.ReelData data in reels)
    {
      if(data.overlays.Count==0) continue;
      PurgeOverlays(data);
    }
    purgeRequired = false;
  }

  /// <summary>
  /// Builds the world matrix for one overlay and draws it on the given layer. push moves it off the
  /// reel plane along z.
  /// </summary>
  void DrawOverlay(int reelID,ReelsetTypes.SymbolOverlay overlay,int layer,float push)
  {
    OverlayData data = overlays.GetOverlayData(overlay.overlayID);
    if(data==null)
    {
      // Data that no longer exists flags the overlay, so the next purge removes it.
      overlay.deleted = true;
      return;
    }
    if(overlay.material==null&&data.prefab3d==null) return;
    ReelsetTypes.ReelData reelData = reels[reelID];
    // top and bottom are the extra rows drawn beyond the viewport when visibleOnly is off: one
    // plus borders plus padding.
    int y = overlay.spin?reelData.ReelToVisible(overlay.symbolID):overlay.symbolID;
    int top = visibleOnly?0:(1+border+borderTop+reelData.paddingTop);
    int bottom = visibleOnly?0:(1+border+borderBottom+reelData.paddingBottom);

    //Support for loop
    if(y>=reelData.visibleSymbols+bottom) y-=reelData.symbols.Length; //position -1 for last symbol
    // Rows above the drawable range are skipped.
    if(y<-top) return;

    int symbolID = reelData.VisibleToReel(y);
    ReelsetTypes.ReelSymbol symbol = reelData.symbols[symbolID];
    GameObject positionOffset = symbol.PositionOffset;
    // Data marked nonAnimatedOnly is skipped while animated, and data marked animatedOnly while
    // not animated, unless the symbol has a position offset object.
    if((overlay.animated?data.nonAnimatedOnly:data.animatedOnly)&&positionOffset.isNull()) return;

    // Centres a reel that has fewer visible symbols than the widest reel. For example, 5 and 3
    // give a one-row shift. Spinning overlays also subtract the reel's scroll offset.
    float yOffset = (maxVisibleSymbols-reelData.visibleSymbols)*0.5f-(overlay.spin?reelData.offset:0f);

    //Draw 3D gameobjects instead if the overlay dicatates it
    if(data.prefab3d)
    {
      // The 3D prefab path uses resetAnimation once and then clears it.
      Draw3dPrefab(data.prefab3d,null,yOffset,reelID,y,1,positionOffset,
        0,false,overlay.animated,overlay.resetAnimation,!overlay.clip);
      overlay.resetAnimation = false;
      return;
    }

    Mesh mesh = data.mesh ? data.mesh : (doubleSided?defaultMesh2Sides:defaultMesh);

    // The scaleWidth property marks a material carrying offset, scale and rotation floats, which
    // are read below.
    bool hasDisplacement = overlay.material.HasProperty("scaleWidth");
    float width = data.scale.x*overlay.scale.x,height = data.scale.y*overlay.scale.y;
    // Row y maps to height visibleSymbols-y-1, so row 0 is on top. z is pushed toward the camera
    // when clipping is off, or for a fully visible animated non-underlay.
    Vector3 position = new Vector3(
      (reelID+data.offset.x*width)*symbolWidth,
      (reelData.visibleSymbols-y-1+yOffset+(data.offset.y+overlay.offset)*height)*symbolHeight,
      !overlay.clip||(!overlay.underlay&&overlay.animated&&FullyVisible(reelID,y,OverlayToSymbol(overlay).Size))?-push:0f);

    position += reelData.symbolOffset;

    // Shrinks the range by one so position offset objects are used only inside the padding and not
    // on the outermost extra row.
    top = visibleOnly?0:top-1;
    bottom = visibleOnly?0:bottom-1;

    // A position offset object either adds to the computed position or, when not additive,
    // replaces it while keeping the data and overlay offsets. Without one, animated non-underlays
    // or popups get a queue five higher.
    if(positionOffset&&y>=-top&&y<reelData.visibleSymbols+bottom)
    {
      if(reelData.symbols[symbolID].AdditiveOffset)
      {
        position.z = -push;
        position += positionOffset.transform.localPosition;
      }
      else
      {
        position = positionOffset.transform.localPosition;
        position.x += data.offset.x*width*symbolWidth;
        position.y += (overlay.offset+data.offset.y)*height*symbolHeight;
        position.z = -push;
      }
      overlay.material.renderQueue = overlay.renderQueue+1; //fix render queue order (go underneath symbol)
    }
    else overlay.material.renderQueue = overlay.animated&&(!overlay.underlay||overlay.popup)?overlay.renderQueue+5:overlay.renderQueue;

    // Normalises the mesh bounds to one symbol cell, and reelGap narrows the width.
    width *= (1f-reelGap)*symbolWidth/mesh.bounds.size.x;
    height *= symbolHeight/mesh.bounds.size.y;

    Matrix4x4 matrix = Matrix4x4.TRS(position,Quaternion.identity,new Vector3(width,height,1f));
    // Rotation comes from the overlay plus the material's own rotation value when it has
    // displacement fields.
    Matrix4x4 rotation = Matrix4x4.TRS(new Vector3(0f,0f,0f),Quaternion.Euler(0f,0f,
      overlay.rotation+(hasDisplacement?overlay.material.GetFloat("rotation"):0f)),new Vector3(1f,1f,1f));
    // The material's offset and scale fields form an extra transform, applied after rotation and
    // before placement.
    Matrix4x4 wallpaperMatrix = hasDisplacement?
      Matrix4x4.TRS(new Vector3(overlay.material.GetFloat("offsetWidth"),overlay.material.GetFloat("offsetHeight"),0f),
      Quaternion.identity,new Vector3(overlay.material.GetFloat("scaleWidth"),overlay.material.GetFloat("scaleHeight"),1f))
      : Matrix4x4.identity;
    // The matrices apply right to left: rotation in mesh space, then the material transform, then
    // position and size. The reel's symbolOffset is skipped only when a non-additive position
    // offset object already supplied the position.
    Graphics.DrawMesh(mesh,transform.localToWorldMatrix*(positionOffset!=null&&!symbol.AdditiveOffset?matrix:symbolOffset*matrix)*wallpaperMatrix*rotation,
      overlay.material,layer);
  }

  /// <summary>
  /// Advances each overlay that has a material by one step per call, fires end and frame-change
  /// events, and sets the tint and alpha.
  /// </summary>
  protected void UpdateOverlayAnimations(ReelsetTypes.ReelData data)
  {
    for(int i=0;i<data.overlays.Count;++i)
    {
      ReelsetTypes.SymbolOverlay overlay = data.overlays[i];
      if(overlay.material==null) continue;

      OverlayData overlayData = overlays.GetOverlayData(overlay.overlayID);
      float alpha = 1f;

      if(overlay.animated) //If the overlay has an animation, play it
      {
        if(overlayData.animation.canAnimate)
        {
          //animation update
          int lastFrame = (int)overlay.currentFrame;
          // The speed is in frames per call and may be negative after a ping-pong bounce.
          overlay.currentFrame += overlay.animationSpeed;
          if(overlay.loop&&overlayData.loop!=OverlayData.AnimationLoop.Anim_PlayOnce)
          {
            // Looping shifts the frame by startFrame, reduces it with FMOD over the period
            // MaxFrames-startFrame, and shifts it back.
            if(overlayData.loop==OverlayData.AnimationLoop.Anim_Loop)
              overlay.currentFrame = PMCore.FMOD(overlay.currentFrame-overlay.startFrame,overlayData.animation.MaxFrames-overlay.startFrame)+overlay.startFrame;
            else //On reverse, reverse the animation
            {
              // Ping-pong clamps to [startFrame, MaxFrames-1] and reverses the speed when clamped.
              // For example, with 10 frames, 9.5 plus 1 gives 10.5, which clamps to 9, and the
              // speed flips.
              float unclampedFrame = overlay.currentFrame;
              overlay.currentFrame = Mathf.Max(overlay.startFrame,Mathf.Min(overlay.currentFrame,overlayData.animation.MaxFrames-1));
              if(overlay.currentFrame!=unclampedFrame) overlay.animationSpeed = -overlay.animationSpeed;
            }
          }
          else
          {
            // Play-once, or loop turned off, clamps the frame. Reaching either end with
            // triggerAnimEnd stops the animation, so the end event fires once.
            overlay.currentFrame = Mathf.Max(overlay.startFrame,Mathf.Min(overlay.currentFrame,overlayData.animation.MaxFrames-1));
            if((overlay.currentFrame==overlayData.animation.MaxFrames-1||overlay.currentFrame==overlay.startFrame)&&overlay.triggerAnimEnd)
            {
              overlay.animated = false;
              foreach(ReelsetEventHandler handler in handlers)
              {
                // Handlers on inactive objects get no events.
                if(!handler.gameObject.activeInHierarchy) continue;
                handler.OverlayOnAnimationEnd(this,overlay.overlayID,data.id,i);
              }
            }
          }
          overlayData.animation.SetCurrentFrame(overlay.material,(int)overlay.currentFrame);
          //Check if frame changed
          int currentFrame = (int)overlay.currentFrame;
          // The event fires only when the integer frame changes, not on fractional steps.
          if(lastFrame!=currentFrame&&overlay.triggerFrameChange)
          {
            foreach(ReelsetEventHandler handler in handlers)
            {
              if(!handler.gameObject.activeInHierarchy) continue;
              handler.OverlayOnFrameChange(this,overlay.overlayID,data.id,i);
            }
          }
        }
        else if(!overlayData.isStatic)
        {
          // Without sprite frames, non-static data pulses alpha instead. currentFrame bounces
          // between 0 and ALPHA_MAX by ALPHA_STEP, and alpha is 1 minus that value.
          overlay.currentFrame += ALPHA_STEP*overlay.animDirection;
          if(overlay.currentFrame>ALPHA_MAX||overlay.currentFrame<0f)
          {
            overlay.animDirection*=-1f;
            overlay.currentFrame = Mathf.Max(0f,Mathf.Min(ALPHA_MAX,overlay.currentFrame));
          }
          alpha = 1f-overlay.currentFrame;
        }
      }
      // Non-animated overlays keep alpha 1, and only the tint differs between full-bright and
      // dark.
      if(overlay.fullBright) overlay.material.color = new Color(fullBrightColor.r,fullBrightColor.g,fullBrightColor.b,alpha);
      else overlay.material.color = new Color(darkColor.r,darkColor.g,darkColor.b,alpha);
    }
  }

  //Draws the osymbols that are found below the reels
  protected void DrawUnderlays()
  {
    // Underlays use the no-clip layer or the object's own layer and are pushed by twice
    // clipOffset.
    foreach(ReelsetTypes.ReelData data in reels)
    {
      foreach(ReelsetTypes.SymbolOverlay overlay in data.overlays)
      {
        if(!overlay.underlay||overlay.deleted) continue;
        DrawOverlay(data.id,overlay,UseNoClipLayer(overlay,data)?noClipLayer.value:gameObject.layer,2f*clipOffset);
      }
    }
  }

  //Draws the symbols that are found above the reels
  protected void DrawOverlays()
  {
    // Layer priority is the animation layer, then the no-clip layer, then the object's own layer.
    foreach(ReelsetTypes.ReelData data in reels)
    {
      foreach(ReelsetTypes.SymbolOverlay overlay in data.overlays)
      {
        if(overlay.underlay||overlay.deleted) continue;
        DrawOverlay(data.id,overlay,UseAnimLayer(overlay,data)?animLayer.value:UseNoClipLayer(overlay,data)?noClipLayer.value:gameObject.layer,2f*clipOffset);
      }
    }
  }
}
