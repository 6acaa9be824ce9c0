/*
 * Device-registration request, fixing only the action path for a RegisterRequestPackage body.
 */
namespace Evlabex.Network
{
    public class RegisterRequest : RequestBase<RegisterRequestPackage>
    {
        public override string ActionParam
        {
            get
            {
                return "/device/register.shtml?";
            }
        }
    }
}
