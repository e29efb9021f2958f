namespace TorsaLia
{
	/// <summary>
	/// Value types of the script language. Parser.TryParseType casts its type-name index straight to
	/// this enum, and typed opcodes and ValueSet slots are indexed by (int)type - 1.
	/// </summary>
	public enum ValueType
	{
		Void,
		Bool,
		Int,
		Float,
		String,
		Object,
		Array,
		Var
	}
}
