namespace VeldaTro.Britenix.Portable.Library
{
	/// <summary>
	/// The kind of one token of an arithmetic definition.
	/// Count and SumUp are the ct() and score() functions under the names the variable builder uses,
	/// and MinMaxFunctionMax / MinMaxFunctionMin are max() and min() as DefArith reports them.
	/// </summary>
	public enum DefArithTypes
	{
		Unknown,

		// Controls
		ControlOpen,
		ControlClose,
		ControlPlus,
		ControlMinus,
		ControlTimes,
		ControlDivide,

		// Values
		ValueEntry,
		ValueConstant,

		// Functions of one entry
		FunctionCount,
		FunctionScore,

		// Functions of a list of entries
		FunctionMax,
		FunctionMin,

		// Functions of one value
		SimpleFunctionSqr,
		SimpleFunctionSqrt,

		// The same values under other names
		Count = FunctionCount,
		SumUp = FunctionScore,
		MinMaxFunctionMax = FunctionMax,
		MinMaxFunctionMin = FunctionMin
	}
}
