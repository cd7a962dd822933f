/*
 * Defines the handler signature for events that carry SenderEventArgs.
 */
namespace Singletons
{
    /// <summary>
    /// Internal, so it can only be used within this assembly.
    /// </summary>
    internal delegate void SenderEventHandler(object sender, SenderEventArgs e);
}
