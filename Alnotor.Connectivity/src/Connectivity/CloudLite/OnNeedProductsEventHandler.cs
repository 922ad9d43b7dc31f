/*
 * Handler signature for events that pass the sender and a device id string.
 */
namespace Alnotor.Connectivity.CloudLite
{
    public delegate void OnNeedProductsEventHandler(object sender, string deviceId);
}
