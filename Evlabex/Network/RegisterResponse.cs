/*
 * Registration reply whose body deserializes as RegisterResponsePackage.
 */
namespace Evlabex.Network
{
    public class RegisterResponse : ResponseBase<RegisterResponsePackage>
    {
    }
}
