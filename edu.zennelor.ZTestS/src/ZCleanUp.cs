/*
 * Declares a parameterless void delegate type that test constructors accept.
 */
namespace edu.zennelor.ZTestS
{
	public delegate void ZCleanUp();
}
