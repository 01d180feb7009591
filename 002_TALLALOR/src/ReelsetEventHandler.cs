/*
 * Base class of empty virtual hooks that reelset components call at spin, landing, payline, symbol
 * and overlay events; subclasses override only the hooks they need. The defaults do not filter
 * anything: both symbol callbacks report a win exactly when the amount is positive, while
 * ProcessPaylineSymbol and ReadyToProcess return true.
 */
using UnityEngine;

public class ReelsetEventHandler : PMComponent {
	public virtual void OnSpinStart(Reelset reelset, int reelID) {}
	public virtual void OnOutcomeSet(Reelset reelset) {}
	public virtual void OnSpinEnd(Reelset reelset) {}
	public virtual void OnReelSpinEnd(Reelset reelset, int reelID) {}
	public virtual void OnReelLand(Reelset reelset, int reelID) {}
	public virtual void UpdatePaylines(Reelset reelset) {}
	public virtual void OnSymbolLand(ReelsetFallingSymbols reelset) {}
	public virtual void OnSymbolScaleComplete(Reelset reelset, int reelID, int symbolID) {}
	public virtual void OnStartupChange(ReelsetCore reelset, int reelID) {}

	/// <summary>
	/// The amount is passed by ref, so an override can change the payout as well as decide whether
	/// it counts; the default keeps the amount and counts it only when it is above zero.
	/// </summary>
	public virtual bool SymbolPaylineCallback(ReelsetPaylines reelset, int symbolID, int instances, ref float amount) { return amount > 0; }
	public virtual bool SymbolFeatureCallback(ReelsetPaylines reelset, int symbolID, int instances, ref float amount) { return amount > 0; }
	public virtual void SymbolAnimationEnd(Reelset reelset, int symbolID, int rID, int sID) {}
	public virtual void SymbolCallback(Reelset reelset, int rID, int sID) {}
	public virtual bool ProcessPaylineSymbol(ReelsetPaylines reelset, int symbolID, int instances) { return true; }

	public virtual void OverlayOnAnimationEnd(ReelsetOverlays reelset, int overlayID, int reelID, int instanceID) {}
	public virtual void OverlayOnFrameChange(ReelsetOverlays reelset, int overlayID, int reelID, int instanceID) {}
	public virtual void OnPaylineAnim(Reelset reelset, int paylineID) {}
	public virtual bool ReadyToProcess() { return true; }
}
