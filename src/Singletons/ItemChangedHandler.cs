namespace Singletons
{
    internal delegate void ItemChangedHandler(object sender, OperationResultEventArgs e);
}
