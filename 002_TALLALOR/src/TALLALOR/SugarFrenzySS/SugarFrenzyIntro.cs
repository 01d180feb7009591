/*
 * Modal intro that releases itself when its animation reports completion.
 */
namespace TALLALOR.SugarFrenzySS {

	[PMModalComponent(true)]
	public class SugarFrenzyIntro : PMComponent {

		public void OnAnimationCompleted() {
			Release();
		}
		
	}
}
