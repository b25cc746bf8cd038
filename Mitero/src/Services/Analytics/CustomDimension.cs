/*
 * Analytics custom dimensions. Each numeric value becomes the N in the posted cdN parameter name,
 * so ApiCP is sent as cd3.
 */
namespace Mitero.Services.Analytics
{
    public enum CustomDimension
    {
        ManagementType = 1,
        AppCP = 2,
        ApiCP = 3,
        Subdomain = 4,
        Connection = 5,
        MenuType = 6,
        AppType = 7,
        PlanTrack = 8,
        PlanType = 9,
        OfficeVersion = 10,
        InstallContext = 11,
        DotNetVersion = 12
    }
}
