/// <summary>
/// Surface and weather the footstep and wheel sounds are played for.
/// </summary>
public static class FootstepsSystem
{
    public enum Weather
    {
        Sun,
        Rain,
        Snow
    }

    public enum SurfaceType
    {
        Tarmac,
        Grass,
        Steel
    }

    public static Weather currentWeather = Weather.Sun;

    public static void SetSun() => currentWeather = Weather.Sun;
    public static void SetRain() => currentWeather = Weather.Rain;
    public static void SetSnow() => currentWeather = Weather.Snow;

    /// <summary>
    /// FMOD surface parameter for a ground layer name: the surface's index, shifted by the weather (wet or snowy ground sounds differ).
    /// </summary>
    public static float GetSurfaceID(string layer)
    {
        if (!System.Enum.TryParse(layer, out SurfaceType surface))
            surface = SurfaceType.Tarmac;

        return (int)surface + (int)currentWeather * System.Enum.GetValues(typeof(SurfaceType)).Length;
    }
}
