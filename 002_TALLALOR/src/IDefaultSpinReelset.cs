/// <summary>
/// A game's spin button (BaseSpinReelset and its game subclasses).
/// </summary>
public interface IDefaultSpinReelset
{
}
