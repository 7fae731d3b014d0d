// Stand-in for the Opencoding console's Email (the parameter of the project's NativeMethods.SendEmail).
namespace Opencoding.Shared.Utils
{
    public class Email
    {
    }
}
