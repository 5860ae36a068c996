/*
 * Declares an internal class with no fields or methods.
 */
namespace Tf_Wpf_OmegaCsv_Client.Services
{
    internal class ApiDownloadService
    {
    }
}
