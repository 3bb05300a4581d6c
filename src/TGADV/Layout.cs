/*
 * Layout has three Split members numbered 0 to 2, and LayoutDir picks Left, Right or Center.
 */
namespace TGADV
{
	public enum Layout
	{
		Split1,
		Split2,
		Split3
	}
	
	public enum LayoutDir
	{
		Left,
		Right,
		Center
	}
}
