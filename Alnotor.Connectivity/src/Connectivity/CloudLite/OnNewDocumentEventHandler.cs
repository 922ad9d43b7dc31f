/*
 * Handler signature for events that pass the sender and an OnNewDocumentEventArgs.
 */
namespace Alnotor.Connectivity.CloudLite
{
    public delegate void OnNewDocumentEventHandler(object sender, OnNewDocumentEventArgs ea);
}
