namespace CsCore
{
    public static class Env
    {
        public static string GetPCName()
        {
            return Environment.MachineName;
        }
    }
}
