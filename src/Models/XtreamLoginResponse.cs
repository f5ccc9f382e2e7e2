using System.Text.Json.Serialization;

namespace GalriTo.Core.Models;

/// <summary>
/// Reply of the bare player API call; UserInfo stays empty when the panel sent no "user_info".
/// </summary>
public sealed class XtreamLoginResponse
{
    [JsonPropertyName("user_info")]
    public XtreamUserInfo UserInfo { get; set; } = new();
}
