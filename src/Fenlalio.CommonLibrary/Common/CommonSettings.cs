/*
 * Fixed identity used as the application name and the transaction user.
 */
namespace Fenlalio.CommonLibrary.Common
{
    public static class CommonSettings
    {
        public const string ApplicationName = "Fenlalio.Communication.Library.RalroRel";

        public const string SystemUserCode = "SYSTEM";
    }
}
