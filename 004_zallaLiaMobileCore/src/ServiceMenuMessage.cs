/*
 * Defines a messenger message that carries its sender and a RefreshParent flag set at
 * construction.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

public class ServiceMenuMessage : MvxMessage
{
    public ServiceMenuMessage(object sender, bool refreshParent)
        : base(sender)
    {
        RefreshParent = refreshParent;
    }

    public bool RefreshParent { get; set; }
}
