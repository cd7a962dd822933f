namespace Singletons
{
	internal delegate void ValueChangedHandler(object sender, RequestFailedEventArgs e);
}
