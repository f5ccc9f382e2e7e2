/*
 * Branding values for one client build: names for display, the data folder and the registry key,
 * the resolver base URL, layout switches, and hex colour strings for the theme, hero tiles, home
 * gradients and login glow.
 */
namespace GalriTo.Core.Branding;

/// <summary>Client-specific theme and API base. Crimson palette.</summary>
public static class BrandConfig
{
    public const string DisplayName = "Orbit Stream";
    public const string ShortName = "OrbitStream";
    public const string DataFolder = "OrbitStream";
    public const string RegistryPath = "SOFTWARE\\Orbit Stream";
    public const string ResolverBaseUrl = "https://api.resolver.example";

    /// <summary>
    /// LogoIncludesWordmark is const, so its value is copied into callers when they compile; the
    /// static readonly flags below are read at run time.
    /// </summary>
    public const bool LogoIncludesWordmark = true;
    public static readonly bool LogoWordmarkTall = false;
    public static readonly bool UsePosterLayout = true;
    public static readonly bool HasBackgroundImage = true;

    public const string ColorBackground = "#080707";
    public const string ColorCard = "#151213";
    public const string ColorBorder = "#4A1520";
    public const string ColorGold = "#D0103A";
    public const string ColorGoldDark = "#7A0A22";
    public const string ColorGoldLight = "#FF4D6D";
    public const string ColorField = "#1C1819";

    public const string HeroLive = "#2A0A12";
    public const string HeroMovies = "#1C1C20";
    public const string HeroSeries = "#24080E";

    public static readonly string[] HomeLiveGradient = ["#1A0408", "#A00E2E", "#FF4D6D"];
    public static readonly string[] HomeMoviesGradient = ["#0E0E10", "#4A4D55", "#D8DBE0"];
    public static readonly string[] HomeSeriesGradient = ["#140406", "#6B0A1C", "#E0485E"];

    /// <summary>
    /// The last six hex digits of LoginGlowStart match ColorGold, and those of LoginGlowEnd match
    /// ColorBackground, each with two extra leading digits.
    /// </summary>
    public const string LoginGlowStart = "#33D0103A";
    public const string LoginGlowEnd = "#00080707";
}
