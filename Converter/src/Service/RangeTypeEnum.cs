namespace Converter.Service
{
	/// <summary>
	/// Whether a transition fires for a character inside its Range or for one outside it
	/// (attribute RangeType of the cell-parse file).
	/// </summary>
	public enum RangeTypeEnum { InRange, NotInRange }
}
