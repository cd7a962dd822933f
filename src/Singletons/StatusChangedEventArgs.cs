/*
 * Sealed event arguments that carry no data beyond the base EventArgs.
 */
namespace Singletons
{
	internal sealed class StatusChangedEventArgs : System.EventArgs
	{
	}
}
