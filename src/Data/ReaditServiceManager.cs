/*
 * Passes each server request straight to an IService and hands back its task without awaiting it.
 * Callers therefore get the RequestResponse exactly as the service produced it, or for
 * DownloadItem possibly null. The service is the concrete Service built in the constructor, so all
 * calls through one manager share its single HttpClient.
 */
using System.Threading.Tasks;

namespace readit.Data
{
    public class ReaditServiceManager
    {
        private IService _service;

        public ReaditServiceManager()
        {
            _service = new Service();
        }

        public Task<readit.Model.RequestResponse> GetLocales()
        {
            return _service.GetLocales();
        }


        public Task<readit.Model.RequestResponse> LoginUser(string email)
        {
            return _service.LoginUser(email);
        }

        public Task<readit.Model.RequestResponse> GetUserCatalogs()
        {
            return _service.GetUserCatalogs();
        }

        public Task<readit.Model.RequestResponse> GetCatalog(string catalogId)
        {
            return _service.GetCatalog(catalogId);
        }

        public Task<readit.Model.RequestResponse> DownloadItem(string catalogId, readit.Model.CatalogItem item)
        {
            return _service.DownloadItem(catalogId, item);
        }

    }                
}
