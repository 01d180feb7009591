namespace TALLALOR.SugarFrenzySS {
	/// <summary>
	/// Creates the Sugar Frenzy feature screen and joins its reelset to the gameplay; the gameplay
	/// finds it under the name "SugarFrenzyInstantiator".
	/// </summary>
	public interface ISugarFrenzyInstantiator {
		void InstantiateSugarFrenzy();
	}
}
