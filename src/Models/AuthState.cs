/*
 * Holds an optional JWT token in one static, process-wide property.
 */
namespace Tf_Wpf_OmegaCsv_Client.Models;

public static class AuthState
{
    public static string? JwtToken { get; set; }
}
