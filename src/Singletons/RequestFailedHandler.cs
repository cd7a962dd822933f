/*
 * Handler signature for events carrying RequestFailedEventArgs, with the raising object as sender.
 */
namespace Singletons
{
	internal delegate void RequestFailedHandler(object sender, RequestFailedEventArgs e);
}
