using System.Threading.Tasks;

namespace readit.Data
{
    /// <summary>
    /// Calls to the web service, each answered with a RequestResponse.
    /// </summary>
    public interface IService
    {
        Task<readit.Model.RequestResponse> GetLocales();

        Task<readit.Model.RequestResponse> LoginUser(string email);

        Task<readit.Model.RequestResponse> GetUserCatalogs();

        Task<readit.Model.RequestResponse> GetCatalog(string catalogId);

        Task<readit.Model.RequestResponse> DownloadItem(string catalogId, readit.Model.CatalogItem item);
    }
}
