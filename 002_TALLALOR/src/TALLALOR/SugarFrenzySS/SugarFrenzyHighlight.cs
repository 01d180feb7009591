/*
 * Drives an Animator from the last reel of the watched reelset. It switches between a spinning
 * anticipation, a SCAT2 hit on the stopped reel, and idle.
 */
namespace TALLALOR.SugarFrenzySS {
	public class SugarFrenzyHighlight : PMComponent {

		/// <summary>
		/// The reelset to be monitored by this highlight.
		/// </summary>
		public Reelset reelset = null;

		/// <summary>
		/// Reference to the animator.
		/// </summary>
		private UnityEngine.Animator anim = null;
		
		/// <summary>
		/// 0 means idle, 1 means SCAT2 is visible on the stopped last reel, and 2 means the last
		/// reel is still spinning.
		/// </summary>
		private int state = 0;
		
		private void Start() {
			anim = GetComponent<UnityEngine.Animator>();
		}
		
		/// <summary>
		/// This runs every physics step, but the state checks mean each animation is started only
		/// once per transition rather than every frame.
		/// </summary>
		private void FixedUpdate() {
			int index = reelset.ReelsCount - 1;
			
			if (reelset.GetRemainingSpin(index) == 0) {
				int target = reelset.symbols.GetSymbolID("SCAT2");
				bool hitfound = false;
				for (int i = 0; i < reelset.GetVisibleSymbols(index); ++i) {
					if (reelset.GetSymbolID(index, i) == target) {
						hitfound = true;
						if (state != 1) {
							state = 1;
							anim.Play("Anticipation2");
							anim.SetBool("Idle", false);
							reelset.AnimateSymbol(target);
						}
						break;
					}
				}
				if (!hitfound && state != 0) {
					state = 0;
					anim.SetBool("Idle", true);
				}
			} else {
				if (state != 2) {
					state = 2;
					anim.Play("Anticipation1");
					anim.SetBool("Idle", false);
				}
			}
		}
	}
}
