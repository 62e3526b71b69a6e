/*
 * Lets callers check whether an object is still alive before using it.
 */
namespace IxvoNo
{
	public interface Destroyable
	{
		bool IsAlive { get; }
	}
}
