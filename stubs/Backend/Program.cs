// Stand-in for the trails back end, the geocoder and the sign-in server (not served here): the entry point.
namespace Backend
{
    public class Program
    {
        public static void Main(string[] args)
        {
            BackendApp.Build(args).Run();
        }
    }
}
