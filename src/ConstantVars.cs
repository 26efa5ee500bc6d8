/// <summary>
/// Shared static settings: the proxy prefix for request URLs, B64_COUNT and a 0.16 TILE_SIZE.
/// </summary>
public static class ConstantVars
{
    //cors information
    public static string CORS_URL = "https://cors.sprites.example/";
    public static int B64_COUNT = 22;
    public static float TILE_SIZE = 0.16f;
}
