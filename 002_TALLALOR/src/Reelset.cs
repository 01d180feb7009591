/*
 * A Unity reel-slot component that builds its symbol quads in Awake, loads reel strips from stored
 * preferences, draws the reels every rendered frame and moves them once per fixed tick. Each
 * reel's state lives in its ReelData: spin is the distance still to travel in symbols, offset is
 * the fraction of a symbol already moved, startup is the strip index at the top and spinState is
 * the landing phase. Spin(reset) starts a reel; Stop, Terminate, NormalizeSpin and SynchronizeSpin
 * only rewrite spin, offset or startup, and Animate consumes them. Progress is reported to every
 * active ReelsetEventHandler in handlers.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[System.Serializable]
public class Reelset : ReelsetPaylines
{
	/// <summary>
	/// When true, Draw also draws clip areas (unless visibleOnly is set), and a spinning reel's
	/// backs need no extra row above the window.
	/// </summary>
	public bool useClipPlanes = true;
	/// <summary>
	/// symbolBack goes behind symbols that are full bright or not visible, symbolBackDark behind
	/// the rest; with both null no backs are drawn.
	/// </summary>
	public Material symbolBack;
	public Material symbolBackDark;
	/// <summary>
	/// reelsetEdges is drawn at the two outer sides and reelsetGap between neighbouring reels, each
	/// one render queue above symbolBack.
	/// </summary>
	public Material reelsetEdges;
	public Material reelsetGap;
	/// <summary>
	/// Both sizes are fractions of symbolWidth; zero turns that strip off.
	/// </summary>
	public float edgesSize;
	public float separatorSize;
	public bool canSpin = true;
	/// <summary>
	/// Stop(int) clears this when it shortens a reel, and Stop() does nothing while it is false; no
	/// code here sets it back to true.
	/// </summary>
	public bool canRespin = true;
	/// <summary>
	/// Symbols travelled per fixed tick while spinning; Awake sets 0.35 if it is left at zero, and
	/// NormalizeSpin uses it to turn seconds into symbols.
	/// </summary>
	public float spinSpeed;
	/// <summary>
	/// Speed of the last half-symbol return in the BounceBack phase; Awake sets 0.2 if it is left
	/// at zero.
	/// </summary>
	public float bounceBackSpeed;
	public int multiReelsetIndex;
	public float currentMultiplier = 1.0f;
	public bool spinBackground;
	/// <summary>
	/// When true, MergeWithReelIDs and ApplyReelIDs return without touching the reels.
	/// </summary>
	public bool offline;

	/// <summary>
	/// Comma-separated integer stops, one per reel in reel order; ApplyCurrentStops reads
	/// currentSpinStops.
	/// </summary>
	public string nextSpinStops;
	public string currentSpinStops;

	/// <summary>
	/// Comma-separated reel ids, each looked up under the key "reel" followed by the id;
	/// currentReelIDs is the last string applied, so the same string is not applied twice.
	/// </summary>
	public string reelIDs;
	public string currentReelIDs;

	public float currentBet;

	public string currentSpinID;
	public float currentWin;

	protected override void SetControllerOwner( SymbolController controller ) {
		controller.owner = this;
	}

	protected override void Awake()
	{
		base.Awake();

		this.UpdateLinks();

		// Defaults apply only to values left at zero, so serialized settings are kept.
		if ( this.ReelsCount == 0 ) {
			this.ReelsCount = 5;
		}

		if ( this.spinSpeed == 0.0f ) {
			this.spinSpeed = 0.35f;
		}

		if ( this.bounceBackSpeed == 0.0f ) {
			this.bounceBackSpeed = 0.2f;
		}

		// Every vertex of the unit plane is rotated here, so both default meshes are already
		// oriented when DrawSymbolMesh uses them.
		Quaternion rot = Quaternion.Euler( 90, 180, 0 );
		this.defaultMesh = Primitive.CreatePlaneMesh( 1.0f, 1.0f, 1, 1 );
		Vector3[] vertices = this.defaultMesh.vertices;
		for ( int i = 0; i < vertices.Length; i++ ) {
			vertices[i] = rot * vertices[i];
		}
		this.defaultMesh.vertices = vertices;
		this.defaultMesh.RecalculateBounds();
		this.defaultMesh.RecalculateNormals();

		this.defaultMesh2Sides = Primitive.CreatePlaneMesh( 1.0f, 1.0f, 1, 1 );
		int[] tri = this.defaultMesh2Sides.triangles;
		// src first holds the index count, then after the division the triangle count.
		int src = tri.Length;
		int[] tri2Sides = new int[2 * src];
		src /= 3;
		// Each triangle is written twice: as-is in the first half and with its last two indices
		// swapped in the second. For example (0,1,2) becomes (0,1,2) and (0,2,1), so the quad
		// shows from both sides even with back faces culled.
		for ( int i = 0; i < src; i++ ) {
			tri2Sides[3 * ( src + i )] = tri2Sides[3 * i] = tri[3 * i];
			tri2Sides[3 * ( src + i ) + 1] = tri2Sides[3 * i + 2] = tri[3 * i + 2];
			tri2Sides[3 * ( src + i ) + 2] = tri2Sides[3 * i + 1] = tri[3 * i + 1];
		}
		// The rotated vertices from the first mesh are reused, so the one- and two-sided meshes
		// line up.
		this.defaultMesh2Sides.vertices = vertices;
		this.defaultMesh2Sides.triangles = tri2Sides;
		this.defaultMesh2Sides.RecalculateBounds();
		this.defaultMesh2Sides.RecalculateNormals();

		if ( this.randomizeOnAwake ) {
			this.RandomizeReels();
		} else {
			foreach ( ReelsetTypes.ReelData data in this.reels ) {
				// The integer Range excludes its upper bound, so startup is always a valid strip
				// index from 0 to Height-1.
				data.startup = UnityEngine.Random.Range( 0, data.Height );
			}
			if ( this.IsInactive ) {
				this.NoHighlights();
			} else {
				this.FullHighlight();
			}
		}

		if ( PMSharedData.gameTypeSS ) {
			paylines.UpdateFromServer();
		}
	}

	/// <summary>
	/// Fills existing strip positions from stored names without changing reel height; only the
	/// first min(names, Height) entries are read. A multi-size symbol is written once at its first
	/// entry and the following Size-1 names are skipped. An unknown name clears the target game,
	/// loads the lobby and stops processing the remaining reels.
	/// </summary>
	public void MergeWithReelIDs( string newReelIDs ) {
		if ( this.offline ) {
			return;
		}
		string[] allReelIDs = newReelIDs.Split( new char[1] { ',' } );
		// Extra ids beyond ReelsCount are ignored, and fewer ids leave the remaining reels
		// unchanged.
		int reelsLen = Math.Min( allReelIDs.Length , this.ReelsCount );
		for ( int i = 0; i < reelsLen; i++ ) {
			if ( PMPlayerPrefs.HasKey( "reel" + allReelIDs[i] ) ) {
				string[] symbolsOnReel = PMPlayerPrefs.GetString( "reel" + allReelIDs[i] , null ).Split( new char[1] { ',' } );
				int symLen = Math.Min( symbolsOnReel.Length , this.reels[i].Height );
				for ( int j = 0; j < symLen; j++ ) {
					int symID = this.symbols.GetSymbolID( symbolsOnReel[j] );
					if ( symID < 0 ) {
						Debug.LogError( "Incorrect symbol name " + symbolsOnReel[j] );
						PMSharedData.TargetGameID = 0;
						PMSharedData.TargetGameShortName = null;
						PMCore.LoadLobby();
						return;
					}
					SetDirectReelItem( i , j , symID , false , true );
					SymbolData symData = symbols.GetSymbolData( symID );
					j += symData.Size - 1;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds each listed reel from its stored names, resizing it to the number of recognised
	/// entries. Unknown names are dropped rather than aborting, so the reel just gets shorter.
	/// </summary>
	public void ApplyReelIDs() {
		if ( this.reelIDs == null ||
			this.currentReelIDs == this.reelIDs ||
			this.offline ) {
			return;
		}
		// currentReelIDs is set before parsing, so a string is not parsed again until reelIDs
		// changes, even if some of its names were unknown.
		this.currentReelIDs = this.reelIDs;
		string[] allReelIDs = this.reelIDs.Split( new char[1] { ',' } );
		int reelsLen = Mathf.Min( allReelIDs.Length , this.ReelsCount );
		for ( int i = 0; i < reelsLen; i++ ) {
			if ( PMPlayerPrefs.HasKey( "reel" + allReelIDs[i] ) ) {
				// Only reels whose key exists are reset to startup 0; the others keep their strip
				// and position.
				this.reels[i].startup = 0;
				string[] symbolsOnReel = PMPlayerPrefs.GetString( "reel" + allReelIDs[i] , null ).Split( new char[1] { ',' } );
				int knownSymbols = 0;
				for ( int j = 0; j < symbolsOnReel.Length; j++ ) {
					int symID = this.symbols.GetSymbolID( symbolsOnReel[j] );
					if ( symID >= 0 ) {
						knownSymbols++;
					}
				}
				if ( knownSymbols < symbolsOnReel.Length ) {
					Debug.LogError( String.Format( "{0} incorrect symbols on reel {1}" , ( symbolsOnReel.Length - knownSymbols ) , allReelIDs[i] ) );
				}
				// The height counts entries, including the repeated names of multi-size symbols.
				// This matches the second pass, where offset grows by Size while j skips Size-1
				// names.
				SetReelHeight( i , knownSymbols , false );
				int offset = 0;
				// Example: names A,B,B,C with B of size 2 give height 4; A goes to 0, B to 1 (its
				// second name is skipped, offset becomes 3), and C to 3.
				for ( int j = 0; j < symbolsOnReel.Length; j++ ) {
					int symID = this.symbols.GetSymbolID( symbolsOnReel[j] );
					if ( symID >= 0 ) {
						SetDirectReelItem( i , offset , symID , false , true );
						SymbolData symData = this.symbols.GetSymbolData( symID );
						j += symData.Size - 1;
						offset += symData.Size;
					} else if ( Debug.isDebugBuild ) {
						Debug.LogError( "Incorrect symbol name " + symbolsOnReel[j] );
					}
				}
			}
		}
		// Overlays are repopulated once, after every reel has been rebuilt.
		PopulateWithOverlays( false );
	}

	public void ApplyReelsAndRandomize()
	{
		this.ApplyReelIDs();
		// Each reel gets its own random start over its current height, which ApplyReelIDs may just
		// have changed.
		for ( int i = 0 ; i < this.ReelsCount ; ++i ) {
			this.SetReelStartSymbol( i , UnityEngine.Random.Range( 0 , this.GetReelHeight( i ) ) , true );
		}
		this.FullHighlight();
	}

	public void ApplyCurrentStops() {
		if ( this.currentSpinStops == null ) return;
		string[] stops = this.currentSpinStops.Split( ',' );
		for ( int i = 0 ; i < stops.Length ; ++i ) {
			// stops[i] applies to reel i, and int.Parse throws on any non-numeric entry.
			SetReelStartSymbol( i , int.Parse( stops[i] ) , false );
		}
	}

	private void DrawSymbolBack()
	{
		if ( this.symbolBack == null && this.symbolBackDark == null ) {
			return;
		}
		int layer = this.gameObject.layer;
		for ( int i = 0; i < this.ReelsCount; i++ ) {
			ReelsetTypes.ReelData data = this.reels[i];
			// Centres shorter reels against the tallest; with maxVisibleSymbols 4 and a 3-symbol
			// reel, the reel starts half a symbol lower.
			float offset = maxVisibleSymbols * 0.5f - data.visibleSymbols * 0.5f;
			// With spinBackground the backs scroll with the reel's offset, and one extra row is
			// drawn at each end to cover the gap that opens.
			if ( spinBackground ) {
				offset -= data.offset;
			}
			int spinOffset = 0;
			if ( data.spin != 0.0f && !this.useClipPlanes ) {
				spinOffset = 1;
			}
			// Example: border 1, visibleSymbols 3, everything else 0 and no spin background gives
			// rows -1 through 3, five backs.
			int from = (spinBackground ? -1 : 0) - borderTop - border - data.paddingTop - spinOffset;
			int to = data.visibleSymbols + border + borderBottom + data.paddingBottom + (spinBackground ? 1 : 0);
			for ( int j = from; j < to; j++ ) {
				ReelsetTypes.ReelSymbol s = data.symbols[data.VisibleToReel( j )];
				Material mat = (s.fullBright || !s.visible ? symbolBack : symbolBackDark);
				DrawSymbolMesh( doubleSided ? this.defaultMesh2Sides : this.defaultMesh , mat , offset , i , j , layer , 1 , ReelsetRendering.baseScale , ReelsetRendering.baseOffset , null , 0.0f , false );
			}
		}
	}

	private void DrawReelEdgesAndSeparators()
	{
		if ( this.symbolBack != null ) {
			if ( this.reelsetGap ) {
				// Raising the queue by one draws gaps and edges after the symbol backs.
				this.reelsetGap.renderQueue = this.symbolBack.renderQueue + 1;
			}

			if ( this.reelsetEdges ) {
				this.reelsetEdges.renderQueue = this.symbolBack.renderQueue + 1;
			}
		}
		if ( this.separatorSize != 0.0f && this.reelsetGap != null ) {
			Mesh m = doubleSided ? this.defaultMesh2Sides : this.defaultMesh;
			// Converts the width from symbolWidth units to mesh units. For example separatorSize
			// 0.1, symbolWidth 2 and a mesh 1 wide give 0.2.
			float size = this.separatorSize * this.symbolWidth / m.bounds.size.x;
			int layer = this.gameObject.layer;
			// Separators sit at the boundaries 1 to ReelsCount-1 and take the height of the taller
			// neighbour.
			for ( int i = 1; i < this.ReelsCount; i++ ) {
				int maxVisibleItem = Mathf.Max( this.reels[i - 1].visibleSymbols , this.reels[i].visibleSymbols );
				this.DrawStrip( m , this.reelsetGap , size , i , maxVisibleItem , layer );
			}
		}
		if ( this.edgesSize != 0.0f && this.reelsetEdges != null ) {
			Mesh m = doubleSided ? this.defaultMesh2Sides : this.defaultMesh;
			float size = this.edgesSize * this.symbolWidth / m.bounds.size.x;
			int layer = this.gameObject.layer;
			// Edges sit at boundary 0 and boundary ReelsCount, the outer sides of the first and
			// last reels.
			this.DrawStrip( m , this.reelsetEdges , size , 0 , this.reels[0].visibleSymbols , layer );
			this.DrawStrip( m , this.reelsetEdges , size , this.ReelsCount , this.reels[this.ReelsCount - 1].visibleSymbols , layer );
		}
	}

	private void Draw()
	{
		if ( this.symbols.SymbolCount == 0 ) {
			Debug.LogWarning( "There are no symbols" );
			return;
		}
		// Steps are issued back to front: backs and strips, then underlays, symbols, falling and
		// permanent symbols, overlays and finally payline boxes.
		if ( this.visibleOnly == false && this.useClipPlanes ) {
			this.DrawClipAreas( this.clipOffset );
		}
		this.DrawSymbolBack();
		this.DrawReelEdgesAndSeparators();
		this.DrawUnderlays();
		this.DrawSymbols();
		this.DrawFallingSymbols();
		this.DrawPermanentSymbols();
		this.DrawOverlays();
		this.DrawPaylineBoxes();
	}

	private void UpdateOffsets( ReelsetTypes.ReelSymbol s , ReelsetTypes.ReelData data , int id ) {
		// A callback that returns false ends the effect: the object is destroyed and the reference
		// cleared, so it is not called again.
		if ( PMComponentExtensions.isValid( s.PositionOffset ) ) {
			if ( s.UpdateOffset != null ) {
				if ( !s.UpdateOffset( data.id , id , s.PositionOffset ) ) {
					PMComponent.SafeDestroy( s.PositionOffset );
					s.PositionOffset = null;
				}
			}
		}
	}

	private void UpdateScale( ReelsetTypes.ReelSymbol s , ReelsetTypes.ReelData data , SymbolData sData , int id ) {
		// Scale moves toward targetScale by scaleSpeed per tick and is clamped there. Example: 1.0
		// toward 1.2 at 0.08 gives 1.08, 1.16, 1.2, and OnSymbolScaleComplete fires only on that
		// third tick. The exact equality holds because Min and Max return targetScale itself.
		if ( s.scale < s.targetScale ) {
			s.scale = Mathf.Min( s.targetScale , s.scale + s.scaleSpeed );
			if ( s.scale == s.targetScale ) {
				foreach ( ReelsetEventHandler handler in this.handlers ) {
					if ( !handler.gameObject.activeInHierarchy ) {
						continue;
					}
					handler.OnSymbolScaleComplete( this , data.id , id );
				}
			}
		} else if ( s.scale > s.targetScale ) {
			s.scale = Mathf.Max( s.targetScale , s.scale - s.scaleSpeed );
			if ( s.scale == s.targetScale ) {
				foreach ( ReelsetEventHandler handler in this.handlers ) {
					if ( !handler.gameObject.activeInHierarchy ) {
						continue;
					}
					handler.OnSymbolScaleComplete( this , data.id , id );
				}
			}
		}
	}

	private void UpdateMaterial( ReelsetTypes.ReelSymbol s , ReelsetTypes.ReelData data , SymbolData sData , int id ) {
		if ( s.material == null ) {
			return;
		}
		// Alpha stays 1 unless the alpha pulse below changes it.
		float matPower = 1.0f;
		if ( s.animated ) {
			if ( sData.animation.canAnimate ) {
				// For frame animations frameID advances by animSpeed in animDirection. It wraps
				// over MaxFrames when looping.
				s.frameID += s.animDirection * sData.animSpeed;
				if ( s.loopAnimation ) {
					s.frameID = PMCore.FMOD( s.frameID , sData.animation.MaxFrames );
				} else {
					// A one-shot animation is clamped and stops at either end with
					// SymbolAnimationEnd. Example: MaxFrames 8, frame 6.5, speed 1 gives 7.5,
					// clamped to 7, and the animation ends.
					s.frameID = Mathf.Max( 0.0f , Mathf.Min( s.frameID , sData.animation.MaxFrames - 1 ) );
					if ( s.frameID == (sData.animation.MaxFrames - 1) || s.frameID == 0.0f ) {
						s.animated = false;
						foreach ( ReelsetEventHandler handler in this.handlers ) {
							if ( !handler.gameObject.activeInHierarchy ) {
								continue;
							}
							handler.SymbolAnimationEnd( this , s.symbolID , data.id , id );
						}
					}
				}
				sData.animation.SetCurrentFrame( s.material , (int)s.frameID );
			} else {
				// Without frame animation, frameID is reused as a pulse that bounces between 0 and
				// ALPHA_MAX, and alpha is 1 minus that value.
				s.frameID += ALPHA_STEP * s.animDirection;
				if ( s.frameID > ALPHA_MAX || s.frameID < 0.0f ) {
					s.animDirection *= -1.0f;
					s.frameID = Mathf.Max( 0.0f , Mathf.Min( ALPHA_MAX , s.frameID ) );
				}
				matPower = 1.0f - s.frameID;
			}
		}

		if ( s.fullBright ) {
			s.material.color = new Color( this.fullBrightColor.r , this.fullBrightColor.g , this.fullBrightColor.b , matPower );
		} else {
			s.material.color = new Color( this.darkColor.r , this.darkColor.g , this.darkColor.b , matPower );
		}
	}

	private void UpdateSymbolAnimations( ReelsetTypes.ReelData data ) {
		// One row beyond border and padding at each end is included, so symbols entering or
		// leaving the window keep animating. Example: border 1, visibleSymbols 3 and no padding
		// update rows -2 through 4.
		int bTop = this.border + this.borderTop + data.paddingTop + 1;
		int bBottom = this.border + this.borderBottom + data.paddingBottom + 1;
		int from = -bTop;
		int to = data.visibleSymbols + bBottom;
		for ( int i = from ; i < to ; i++ ) {
			ReelsetTypes.ReelSymbol s = data.symbols[data.VisibleToReel( i )];
			SymbolData sData = this.symbols.GetSymbolData( s.symbolID );
			// Symbols with no SymbolData are skipped entirely.
			if ( sData == null ) continue;
			this.UpdateScale( s , data , sData , i );
			this.UpdateOffsets( s , data , i );
			this.UpdateMaterial( s , data , sData , i );
		}
	}

	private void UpdateAnimations( ReelsetTypes.ReelData data )
	{
		this.UpdateSymbolAnimations( data );
		this.UpdateOverlayAnimations( data );
	}

	private void UpdateSpin( ReelsetTypes.ReelData data )
	{
		if ( data.spin != 0.0f ) {
			// The step never exceeds the remaining spin, so a reel cannot overshoot its target,
			// and BounceBack moves the reel backwards at bounceBackSpeed.
			float currentSpinSpeed = Mathf.Min( data.spinState == ReelsetTypes.eSpinState.SpinState_BounceBack ? bounceBackSpeed : spinSpeed , data.spin );
			data.spin -= currentSpinSpeed;
			data.offset += data.spinState == ReelsetTypes.eSpinState.SpinState_BounceBack ? -currentSpinSpeed : currentSpinSpeed;
			// Whole symbols travelled leave offset and are handed to OffsetStartup as delta.
			int delta = (int)data.offset;
			data.offset -= delta;
			// Snapping within 0.001 absorbs float drift. An offset of 0.9995 counts as one more
			// whole symbol with offset 0.
			if ( Mathf.Abs( 1.0f - data.offset ) < 0.001f ) {
				data.offset = 0;
				delta += 1;
			} else if ( Mathf.Abs( data.offset ) < 0.001f ) {
				data.offset = 0.0f;
			}
			if ( data.offset == 0.0f ) {
				// Once the reel sits on a symbol edge, spin is rounded so drift does not leave a
				// tiny remainder that would delay the landing.
				data.spin = (float)Math.Round( data.spin );
			}
			data.OffsetStartup( delta );
			if ( delta != 0 ) {
				foreach ( ReelsetEventHandler handler in this.handlers ) {
					if ( !handler.gameObject.activeInHierarchy ) {
						continue;
					}
					handler.OnStartupChange( this , data.id );
				}
			}
			// Phases: Spin reaching zero gets 0.5 more forward travel and fires OnReelLand; Bounce
			// then gets 0.5 back as BounceBack; BounceBack reaching zero fires OnReelSpinEnd. The
			// state stays BounceBack until Spin(reset).
			if ( data.spin == 0.0f ) {
				if ( data.spinState == ReelsetTypes.eSpinState.SpinState_Spin ) {
					data.spinState = ReelsetTypes.eSpinState.SpinState_Bounce;
					data.spin = 0.5f;
					foreach ( ReelsetEventHandler handler in this.handlers ) {
						if ( !handler.gameObject.activeInHierarchy ) {
							continue;
						}
						handler.OnReelLand( this , data.id );
					}
				} else if ( data.spinState == ReelsetTypes.eSpinState.SpinState_Bounce ) {
					data.spinState = ReelsetTypes.eSpinState.SpinState_BounceBack;
					data.spin = 0.5f;
				} else {
					foreach ( ReelsetEventHandler handler in this.handlers ) {
						if ( !handler.gameObject.activeInHierarchy ) {
							continue;
						}
						handler.OnReelSpinEnd( this , data.id );
					}
				}
			}
		}
	}

	/// <summary>
	/// One fixed tick for all reels. isSpinning (a reel moving or a symbol falling) is sampled
	/// before the updates and isAnimating after them, so OnSpinEnd fires on exactly the tick where
	/// the last moving reel or falling symbol comes to rest, not on later idle ticks.
	/// </summary>
	private void Animate()
	{
		this.UpdatePaylineBoxes();
		bool isSpinning = false;
		bool isAnimating = false;
		for ( int i = 0 ; i < this.ReelsCount ; ++i ) {
			ReelsetTypes.ReelData data = this.reels[i];
			this.UpdateAnimations( data );
			if ( data.spin != 0.0f || data.fallingSymbols.Count > 0 ) {
				isSpinning = true;
			}
			this.UpdateSpin( data );
			if ( data.spin != 0.0f ) {
				isAnimating = true;
			}
		}
		// Falling symbols keep the spin open, and permanent symbols are only deleted once nothing
		// moves.
		isAnimating |= UpdateFallingSymbols();
		UpdatePermanentSymbols();
		if ( isSpinning && !isAnimating ) {
			DeleteAllPermanentSymbols();
			foreach ( ReelsetEventHandler handler in this.handlers ) {
				if ( !handler.gameObject.activeInHierarchy ) {
					continue;
				}
				handler.OnSpinEnd( this );
			}
		}
	}

	/// <summary>
	/// With reset, starts a fresh spin of amount symbols and clears the wins, payline boxes and
	/// once-per-spin sound record. Without reset, adds to the remaining spin and, with
	/// adjustStartup, shifts startup too.
	/// </summary>
	public void Spin( int reelID , int amount , bool reset = false , bool adjustStartup = false ) {
		ReelsetTypes.ReelData data = this.reels[reelID];
		if ( reset ) {
			foreach ( ReelsetTypes.ReelSymbol s in data.symbols ) {
				s.fullBright = true;
				s.loopAnimation = true;
				s.frameID = 0;
				// Only symbols whose data is spinAnimated keep animating while the reel moves.
				s.animated = this.symbols.GetSymbolData( s.symbolID ).spinAnimated;
			}
			foreach ( ReelsetTypes.SymbolOverlay ov in data.overlays ) {
				if ( !ov.spin ) {
					continue;
				}
				ov.clip = true;
			}
			data.spin = amount;
			data.offset = 0.0f;
			data.spinState = ReelsetTypes.eSpinState.SpinState_Spin;
			this.paylines.ClearWins();
			this.symbols.ClearWins();
			this.ClearPaylineBoxes();
			foreach ( ReelsetEventHandler handler in this.handlers ) {
				if ( !handler.gameObject.activeInHierarchy ) {
					continue;
				}
				handler.OnSpinStart( this , reelID );
			}
			// Clearing this lets each symbol sound in AnimateSymbol play again in the new spin.
			ReelsetPaylines.alreadyAnimated.Clear();
		} else {
			data.spin += amount;
			if ( adjustStartup ) {
				data.startup += amount;
				// Wraps startup into the strip. Example: Height 20, startup 3, amount -5 gives -2,
				// then 18.
				while ( data.startup < 0 ) {
					data.startup += data.Height;
				}
				data.startup %= data.Height;
				foreach ( ReelsetEventHandler handler in this.handlers ) {
					if ( !handler.gameObject.activeInHierarchy ) {
						continue;
					}
					handler.OnStartupChange( this , reelID );
				}
			}
		}
	}

	/// <summary>
	/// Staggers the reels that still have spin so that the last one has about time seconds of
	/// travel left, spacing symbols more than the one before. Example: spinSpeed 0.35, time 2 and
	/// fixed step 0.02 give 35; with 5 reels and spacing 8 they get 3, 11, 19, 27, 35 (at least the
	/// visible height of reel 0).
	/// </summary>
	public void NormalizeSpin( float time , int spacing = 8 ) {
		List<int> normalize = new List<int>();
		for ( int i = 0; i < this.ReelsCount; ++i ) {
			if ( reels[i].spin > 0 ) {
				normalize.Add( i );
			}
		}
		// Seconds divided by the fixed step gives ticks, and ticks times spinSpeed gives symbols.
		int minSpin = (int)( ( this.spinSpeed * time ) / Time.fixedDeltaTime );
		int adjustedSpin = Math.Max( this.GetVisibleSymbols( 0 ) , minSpin - spacing * ( normalize.Count - 1 ) );
		for ( int i = 0; i < normalize.Count; ++i ) {
			ReelsetTypes.ReelData data = reels[normalize[i]];
			data.spin = adjustedSpin + i * spacing;
		}
	}

	/// <summary>
	/// Moves with the other reelset from now on: each reel takes the other's remaining spin, offset
	/// and spin state, so its target (where it lands) is counted the same way.
	/// </summary>
	public void SynchronizeSpin( Reelset other ) {
		for ( int r = 0; r < this.ReelsCount; ++r ) {
			reels[r].spin = other.reels[r].spin;
			reels[r].offset = other.reels[r].offset;
			reels[r].spinState = other.reels[r].spinState;
		}
	}

	/// <summary>
	/// Jumps a spinning reel almost to its target so only its final visible symbols scroll in.
	/// Example: spin 27.6, 3 visible, offset non-zero: 24 strip steps are skipped and spin becomes
	/// 4. Returns false outside the Spin phase or when it is already that close.
	/// </summary>
	public bool Stop( int reelID ) {
		ReelsetTypes.ReelData data = this.reels[reelID];
		if ( data.spinState != ReelsetTypes.eSpinState.SpinState_Spin ) {
			return false;
		}
		int delta = (int)data.spin - data.visibleSymbols;
		if ( delta > 0 ) {
			this.canRespin = false;
			data.OffsetStartup( delta );
			data.spin = data.visibleSymbols + (data.offset != 0.0f ? 1 : 0);
			data.offset = 0.0f;
			foreach ( ReelsetEventHandler handler in this.handlers ) {
				if ( !handler.gameObject.activeInHierarchy ) {
					continue;
				}
				handler.OnStartupChange( this , reelID );
			}
			return true;
		}
		return false;
	}
	/// <summary>
	/// The check runs once, so all reels are shortened in one call even though the first success
	/// clears canRespin.
	/// </summary>
	public bool Stop() {
		if ( this.canRespin == false ) {
			return false;
		}
		bool res = false;
		for ( int i = 0 ; i < this.reels.Count ; ++i ) {
			res |= this.Stop( i );
		}
		return res;
	}

	/// <summary>
	/// With bounce, each spinning reel keeps only what takes it to the next symbol edge (a whole
	/// symbol when it sits on one), so it settles and then bounces normally. Without bounce, the
	/// remaining whole steps are applied to startup at once and the reel ends immediately, with no
	/// landing or bounce events.
	/// </summary>
	public void Terminate( bool bounce = false )
	{
		if ( bounce ) {
			for ( int i = 0 ; i < this.ReelsCount ; ++i ) {
				if ( this.reels[i].spinState != ReelsetTypes.eSpinState.SpinState_Spin || this.reels[i].spin == 0.0f ) {
					continue;
				}
				// Keeps only the fractional part, or one whole symbol on an edge. Example: 7.4
				// becomes 0.4 and 5.0 becomes 1.0.
				this.reels[i].spin -= (float)Math.Ceiling( this.reels[i].spin ) - 1;
			}
		} else {
			bool spinEnded = false;
			for ( int i = 0 ; i < this.ReelsCount ; ++i ) {
				ReelsetTypes.ReelData data = this.reels[i];
				if ( data.spin == 0.0f ) {
					continue;
				}
				// The fraction of spin is dropped; only whole steps move startup.
				data.OffsetStartup( (int)data.spin );
				data.offset = 0;
				data.spin = 0;
				foreach ( ReelsetEventHandler handler in this.handlers ) {
					if ( !handler.gameObject.activeInHierarchy ) {
						continue;
					}
					handler.OnStartupChange( this , i );
					handler.OnReelSpinEnd( this , i );
				}
				spinEnded = true;
			}
			if ( spinEnded ) {
				DeleteAllPermanentSymbols();
				// This OnSpinEnd loop calls every handler, without the active check used for the
				// per-reel events.
				foreach ( ReelsetEventHandler handler in this.handlers ) {
					handler.OnSpinEnd( this );
				}
			}
		}
	}

	/// <summary>
	/// Same as Terminate(bool) for one reel, but here OnReelSpinEnd precedes OnStartupChange.
	/// OnSpinEnd fires only if no other reel has spin left.
	/// </summary>
	public void Terminate( int reelID , bool bounce = false )
	{
		ReelsetTypes.ReelData data = this.reels[reelID];
		if ( data.spin == 0.0f ) {
			return;
		}
		if ( bounce ) {
			if ( data.spinState == ReelsetTypes.eSpinState.SpinState_Spin ) {
				// Bounce trims only during the Spin phase; a reel already landing keeps its
				// remaining bounce.
				data.spin -= (float)Math.Ceiling( data.spin ) - 1;
			}
		} else {
			data.OffsetStartup( (int)data.spin );
			data.offset = 0;
			data.spin = 0;
			foreach ( ReelsetEventHandler handler in this.handlers ) {
				if ( !handler.gameObject.activeInHierarchy ) {
					continue;
				}
				handler.OnReelSpinEnd( this , reelID );
				handler.OnStartupChange( this , reelID );
			}
			for ( int i = 0 ; i < this.ReelsCount ; ++i ) {
				if ( this.reels[i].spin != 0.0f ) {
					return;
				}
			}
			DeleteAllPermanentSymbols();
			foreach ( ReelsetEventHandler handler in this.handlers ) {
				handler.OnSpinEnd( this );
			}
		}
	}

	/// <summary>
	/// Walks each whole strip from startup, marking every symbol for reset, and jumps running
	/// animations to their end frame. Only non-looping or spin-animated symbols report
	/// SymbolAnimationEnd, with i as the offset from startup. reset forces every symbol back to
	/// frame 0 without events.
	/// </summary>
	public void TerminateAnimations( bool reset = false ) {
		foreach ( ReelsetTypes.ReelData data in this.reels ) {
			// Adding Height keeps the modulo non-negative for startup values down to -Height.
			int from = (data.startup + data.Height) % data.Height;
			for ( int i = 0 ; i < data.Height ; ++i ) {
				ReelsetTypes.ReelSymbol s = data.symbols[from];
				SymbolData sData = symbols.GetSymbolData( s.symbolID );
				s.resetAnimation = true;
				if ( sData.animation == null ) {
					from = ( from + 1 ) % data.Height;
					continue;
				}
				if ( !s.animated || reset ) {
					s.animated = false;
					if ( sData.animation.canAnimate ) {
						s.frameID = 0;
						sData.animation.SetCurrentFrame( s.material , (int)s.frameID );
					}
					from = ( from + 1 ) % data.Height;
					continue;
				}
				// A forward animation ends on its last frame, and any other direction ends on
				// frame 0.
				if ( s.animDirection == 1 ) {
					s.frameID = symbols.GetSymbolData( s.symbolID ).animation.MaxFrames - 1;
				} else {
					s.frameID = 0;
				}
				s.animated = false;
				sData.animation.SetCurrentFrame( s.material , (int)s.frameID );
				if ( !s.loopAnimation || symbols.GetSymbolData( s.symbolID ).spinAnimated ) {
					foreach ( ReelsetEventHandler handler in this.handlers ) {
						if ( !handler.gameObject.activeInHierarchy ) {
							continue;
						}
						handler.SymbolAnimationEnd( this , s.symbolID , data.id , i );
					}
				}
				from = ( from + 1 ) % data.Height;
			}

			// All overlays return to their start frame and stop, whatever their state.
			foreach ( ReelsetTypes.SymbolOverlay ov in data.overlays ) {
				ov.animated = false;
				ov.currentFrame = ov.startFrame;
				ov.resetAnimation = true;
				OverlayData ovData = overlays.GetOverlayData( ov.overlayID );
				if ( ovData == null ) continue;
				ovData.animation.SetCurrentFrame( ov.material , ( int ) ov.currentFrame );
			}
		}
	}

	/// <summary>
	/// True while any reel has spin, or a visible symbol is spin-animated and animating, or has a
	/// one-shot animation still in its frame range. Looping animations alone do not count.
	/// </summary>
	public bool Running() {
		for ( int r = 0 ; r < this.ReelsCount ; ++r ) {
			ReelsetTypes.ReelData data = reels[r];
			if ( data.spin != 0.0f ) {
				return true;
			}
			// Starts two rows above the window, then steps one strip entry per row. Rows before 0
			// count only if the symbol reaches down into the window: a size-2 symbol at -1 counts,
			// one at -2 does not.
			int rel = data.VisibleToReel( -2 );
			for ( int i = -2 ; i < data.visibleSymbols ; ++i ) {
				ReelsetTypes.ReelSymbol s = data.symbols[rel];
				SymbolData sData = symbols.GetSymbolData( s.symbolID );
				if ( !s.visible || ( i + sData.Size ) <= 0 ) {
					rel = ( rel + 1 ) % data.Height;
					continue;
				}
				if ( sData.spinAnimated && s.animated ) {
					return true;
				}
				if ( s.animated && !s.loopAnimation && s.frameID >= 0 && s.frameID < sData.animation.MaxFrames ) {
					return true;
				}
				rel = ( rel + 1 ) % data.Height;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks reel travel only, unlike Running it ignores animations and falling symbols.
	/// </summary>
	public bool Spinning() {
		for ( int r = 0; r < this.ReelsCount; ++r ) {
			if ( reels[r].spin != 0.0f ) return true;
		}
		return false;
	}

	/// <summary>
	/// Starts matching visible symbols and overlays; -1 for reelID or reelPosition means no filter.
	/// The result reports only whether a reel symbol matched, not an overlay.
	/// </summary>
	public bool AnimateSymbol( int symbolID , int reelID = -1 , int reelPosition = -1 ) {
		bool found = false;
		foreach ( ReelsetTypes.ReelData data in this.reels ) {
			if ( reelID >= 0 && data.id != reelID ) {
				continue;
			}
			for ( int i = 0 ; i < data.visibleSymbols ; ++i ) {
				if ( reelPosition >= 0 && i != reelPosition ) {
					continue;
				}
				ReelsetTypes.ReelSymbol s = data.symbols[data.VisibleToReel( i )];
				if ( s.symbolID != symbolID ) {
					continue;
				}
				s.animated = true;
				s.resetAnimation = true;
				found = true;
				SymbolData sData = this.symbols.GetSymbolData( s.symbolID );
				// Each sound plays once per spin, keyed by its hash code until the next
				// Spin(reset).
				if ( sData.animSound && !ReelsetPaylines.alreadyAnimated.ContainsKey( sData.animSound.GetHashCode() ) ) {
					PMMusicSource.instance.PlayOneShot( sData.animSound , 1.0f );
					ReelsetPaylines.alreadyAnimated.Add( sData.animSound.GetHashCode() , true );
				}
			}
			foreach ( ReelsetTypes.SymbolOverlay ov in data.overlays ) {
				OverlayData ovData = this.overlays.GetOverlayData( ov.overlayID );
				// Overlays that spin store a strip index that is converted to a row; fixed
				// overlays store the row directly.
				int position = ov.spin ? data.ReelToVisible( ov.symbolID ) : ov.symbolID;
				if ( position < 0 || position >= data.visibleSymbols ) {
					continue;
				}
				if ( reelPosition >= 0 && position != reelPosition ) {
					continue;
				}
				if ( ovData.SymbolID == symbolID ) {
					ov.animated = ov.fullBright = true;
					ov.currentFrame = ov.startFrame;
					ov.resetAnimation = true;
				}
			}
		}
		return found;
	}

	/// <summary>
	/// symbolID here is a row position, not a symbol type. It only turns highlighting on and leaves
	/// other symbols as they are.
	/// </summary>
	public void HighlightSymbol( int reelID , int symbolID ) {
		if ( reelID >= this.ReelsCount ) {
			return;
		}
		ReelsetTypes.ReelData data = this.reels[reelID];
		if ( symbolID >= data.Height ) {
			return;
		}
		data.symbols[data.VisibleToReel( symbolID )].fullBright = true;
	}

	/// <summary>
	/// Drawing runs every rendered frame from the state that FixedUpdate last advanced.
	/// </summary>
	public void Update()
	{
		this.ResetSymbolAvailability();
		this.Draw();
		this.PurgeOverlays();
		this.PurgeSymbolInstances();
	}

	/// <summary>
	/// Movement runs at the fixed rate, so spinSpeed is a per-tick distance.
	/// </summary>
	public void FixedUpdate()
	{
		this.Animate();
		this.PurgeOverlays();
	}

	/// <summary>
	/// A visible symbol counts when it lies on any valid payline or its data pays on its own.
	/// Handlers get the reel id and row, and the return value is the count.
	/// </summary>
	public int ForEachWinningItem() {
		int winning = 0;
		foreach ( ReelsetTypes.ReelData data in this.reels ) {
			for ( int i = 0 ; i < data.visibleSymbols ; ++i ) {
				int relID = data.TargetToReel( i );
				ReelsetTypes.ReelSymbol s = data.symbols[relID];
				if ( s.validPaylines.Count > 0 || symbols.GetSymbolData( s.symbolID ).pays > 0 ) {
					foreach ( ReelsetEventHandler handler in this.handlers ) {
						if ( !handler.gameObject.activeInHierarchy ) {
							continue;
						}
						handler.SymbolCallback( this , data.id , i );
					}
					winning++;
				}
			}
		}
		return winning;
	}

	/// <summary>
	/// Payline elements are 1-based rows per reel, so element 2 on reel 0 is row 1. Reels are taken
	/// by list position j, and handlers receive j as the reel.
	/// </summary>
	public int ForEachPaylineItem( int paylineID , bool winningOnly = true ) {
		if ( paylineID >= paylines.CurrentConfig.PaylineCount ) {
			return 0;
		}
		int winning = 0;
		PaylineData data = paylines.CurrentConfig.GetPaylineData( paylineID );
		for ( int j = 0 ; j < data.elements.Count ; ++j ) {
			ReelsetTypes.ReelData reelData = this.reels[j];
			int i = data.elements[j] - 1;
			int relID = reelData.TargetToReel( i );
			ReelsetTypes.ReelSymbol s = reelData.symbols[relID];
			if ( winningOnly == false || s.validPaylines.ContainsKey( paylineID ) || symbols.GetSymbolData( s.symbolID ).pays > 0 ) {
				foreach ( ReelsetEventHandler handler in this.handlers ) {
					if ( !handler.gameObject.activeInHierarchy ) {
						continue;
					}
					handler.SymbolCallback( this , j , i );
				}
				winning++;
			}
		}
		return winning;
	}

	/// <summary>
	/// Counts visible occurrences of one symbol. Its SymbolCallback loop calls every handler,
	/// without the active check used elsewhere.
	/// </summary>
	public int ForEachSymbol( int symbolID , bool winningOnly = true ) {
		if ( symbolID >= this.symbols.SymbolCount ) {
			return 0;
		}
		int count = 0;
		foreach ( ReelsetTypes.ReelData data in this.reels ) {
			for ( int i = 0 ; i < data.visibleSymbols ; ++i ) {
				int relID = data.TargetToReel( i );
				ReelsetTypes.ReelSymbol s = data.symbols[relID];
				if ( s.symbolID != symbolID ) continue;
				if ( winningOnly == false || s.validPaylines.Count > 0 || symbols.GetSymbolData( symbolID ).pays > 0 ) {
					foreach ( ReelsetEventHandler handler in this.handlers ) {
						handler.SymbolCallback( this , data.id , i );
					}
					count++;
				}
			}
		}
		return count;
	}
}
