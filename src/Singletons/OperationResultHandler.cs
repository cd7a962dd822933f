/*
 * Handler signature for events carrying OperationResultEventArgs, with the raising object as
 * sender.
 */
namespace Singletons
{
    internal delegate void OperationResultHandler(object sender, OperationResultEventArgs e);
}
