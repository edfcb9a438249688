/*
 * State values for stored settings, of which Active is the only one.
 */
namespace Fenlalio.CommonLibrary.Entities.Common
{
    public enum BaseStateEnum
    {
        Active
    }
}
