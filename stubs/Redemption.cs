// Stand-in for Redemption.SafeCurrentUser, a COM library that tells the add-in who the Outlook user
// is: the interface LicenseMan casts to. Under Mono, Type.GetTypeFromProgID throws before it is
// reached.
namespace Redemption
{
    public interface SafeCurrentUser
    {
        string Name { get; }
        string SMTPAddress { get; }
        void Cleanup();
    }
}
