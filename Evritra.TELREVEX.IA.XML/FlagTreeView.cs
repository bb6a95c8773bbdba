namespace Evritra.TELREVEX.IA.XML
{
	/// <summary>
	/// 两个快照中同一段/表的 CHK 比较结果
	/// </summary>
	public enum FlagTreeView
	{
		NEITHER,
		DIFFERENT,
		PARAMETERLEFT,
		PARAMETERRIGHT
	}
}
