/*
 * Leaves the free-games label text untouched by overriding its update with nothing.
 */
using UnityEngine;

namespace TALLALOR.SugarFrenzySS {
	[PMModalComponent(true)]
	public class SugarFrenzyFreeGames : FreeGamesLabel {

		protected override void UpdateLabelText() {
			// Empty
		}

	}
}
