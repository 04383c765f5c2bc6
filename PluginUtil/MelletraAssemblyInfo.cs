internal class MelletraAssemblyInfo
{
    public const string Version = "5.0.7460.37975";
}
