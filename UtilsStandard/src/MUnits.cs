namespace UtilsStandard
{
	/// <summary>
	/// Einheiten der Messwerte: °C, °F, K, %rF, mV.
	/// </summary>
	public enum MUnits
	{
		C,
		F,
		K,
		Percent,
		mV,
	}

	public enum MUnitGroups
	{
		Temperature,
		Humidity,
		Voltage,
	}
}
