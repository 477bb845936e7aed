namespace EdecBeispielClient
{
    public partial class App
    {
    }
}
