/*
 * Kinds of answer a question takes, stored as short; Unknown is zero.
 */
namespace VeldaTro.Britenix.Portable.Library
{
	public enum AnswerType : short
	{
		Unknown,
		Single,
		Multi,
		Integer,
		Float,
		Character,
		Date,
		Time,
		Verbatim,
		None
	}
}
