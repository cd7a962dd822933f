/*
 * Defines an internal delegate type taking a sender object and StatusChangedEventArgs.
 */
namespace Singletons
{
	internal delegate void StatusChangedHandler(object sender, StatusChangedEventArgs e);
}
