/// <summary>
/// The direction a payline pays in; left to right is the default of PaylineData.order.
/// </summary>
public enum PaylineOrder
{
	Payline_LeftToRight = 0,
	Payline_RightToLeft,
	Payline_BothWays
}
