/*
 * Provides an authorized POST action, reached as api/Manage/ResetTestEnvironvet, that empties a
 * fixed test data directory and refills it from an embedded zip resource.
 */
using DraravoAPITests;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace RestApiServer.Controllers
{
    [Authorize]
    public class ManageController : ApiController
    {
        private ManageController()
        {
        }

        [HttpPost]
        public virtual HttpResponseMessage ResetTestEnvironvet()
        {
            UnzipTestData(@"c:\b\DraravoTestDataRestApi");
            return Request.CreateResponse(HttpStatusCode.OK, "Edisondatabasen återställd!");
        }

        private static void UnzipTestData(string dir)
        {
            dir = System.IO.Path.GetFullPath(dir);
            try
            {
                // Deleting first leaves an empty directory for extraction; a missing directory is
                // not treated as an error.
                System.IO.Directory.Delete(dir, true);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                //ignore
            }

            System.IO.Directory.CreateDirectory(dir);
            SetupTestData.ExtractEmbeddedResource(@"RestApiServer.Resources.Testdata.zip", dir);
        }
    }
}
