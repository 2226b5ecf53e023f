/// <summary>
/// Holds two constant version strings: the product version and a compatible version.
/// </summary>
class AppVersions
{
    internal const string ProductVersion = "6.9.3.0";
    internal const string CompatibleVersion = "6.2.0";
}
