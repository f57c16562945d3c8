/*
 * Sends product data and handles upload results for an export folder. The constructor sets the
 * process-wide current company and prepares the context and dependency resolver. Products then
 * sends the list built by UpdateProducts as JSON to /api/update-data-from-erp. ConfirmDownload
 * completes with true without any request. OnUploadCompleted reads a pipe-separated user state and
 * moves the named file into PROCESSD on success, or into INVALID when the reply reports an
 * improper file.
 */
using Newtonsoft.Json;
using RalnoLia.Core;
using RalnoLia.Core.Infrastructure;
using RalnoLia.Services;
using LorbeRo.Common;
using RalnoLia.Core.CompanyDomain;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace LorbeRo.Prompt
{
    public partial class TPPush
    {
        private readonly DependencyResolver resolver;
        /// <summary>
        /// Export folder under the application directory. Products requires it to exist, and
        /// OnUploadCompleted moves files from it.
        /// </summary>
        string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pharmarack", "Export");
        /// <summary>
        /// Written in lower case because it is compared against lowercased reply content, which
        /// makes the match case-insensitive.
        /// </summary>
        string improperFile = "improper file!";
        public TPPush(CompanyData cmp)
        {
            // Global.CurrentCompany is static, so constructing another TPPush replaces the company
            // for the whole process. That includes the Supplier value PharmarackPull reads.
            Global.CurrentCompany = cmp;

            RalnoLiaContext.Initialize(false);
            DependencyResolver.RefreshLifeTimeScopeOnComapanyChange();
            resolver = new DependencyResolver();
            
        }

        /// <summary>
        /// Returns false when the export folder is missing, when the service answers with a
        /// non-success status, or when an exception occurs. An empty product list sends nothing and
        /// returns true.
        /// </summary>
        public async Task<bool> Products(string url, string VendorId, string UserId, string Password, byte[] content, string Company = null)
        {
            try
            {
                string folder = Folder; 
                if (!string.IsNullOrEmpty(url))
                {
                    Utils.InserLogTPModule(string.Format("TPPush Products websync folder {0}", folder));


                    if (!CommonUtils.FolderExist(folder, "Product folder: {0} doesn't exist!"))
                        return false;

                    CommonUtils.EnsureFolder(folder, "PROCESSD");
                    List<TPProductClass> pending = UpdateProducts(Password);
                    if (pending.Count > 0)
                    {
                        using (var client = new HttpClient())
                        {
                            client.BaseAddress = new Uri(url);
                            var apiUrl = string.Format("/api/update-data-from-erp");
                            var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
                            request.Headers.Add("accept", "application/json");
                            var jsonData = JsonConvert.SerializeObject(pending);
                            request.Content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                            var response = await client.SendAsync(request);
                            // The reply body is logged before the status check, so rejected
                            // updates are logged as well.
                            Utils.InserLogTPModule(string.Format("TPPush Products Response {0}", response.Content.ReadAsStringAsync().Result));
                            if (!response.IsSuccessStatusCode)
                            {
                                return false;
                            }
                        }
                    }
                }
                // True is also returned when url is empty, where no work is done; an answer other
                // than a success status gives false.
                return true;
            }
            catch (Exception e)
            {
                Utils.InserLogTPModule(string.Format("TPPush Products Exception {0}", e));
                return false;
            }
        }
        /// <summary>
        /// Completes with true immediately and sends nothing, whatever the arguments.
        /// </summary>
        public async Task<bool> ConfirmDownload(List<OrderProcessedStatus> Data, string url, string UserId)
        {            
            return await Task.FromResult(true);

        }

        /// <summary>
        /// Treats null, an empty string and a missing directory alike. The message, when given, is
        /// formatted with the folder as {0} and logged.
        /// </summary>
        private bool FolderExist(string folder, string nonExistText = null)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                if (!string.IsNullOrEmpty(nonExistText))
                {
                    Utils.InserLogPharmarack(string.Format(nonExistText, folder));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// UserState has the form folder|file|distributor. With one part, only FolderName is set
        /// and fileName stays empty, so no file is moved. For example, "statements|a.csv" sets
        /// FolderName to statements and fileName to a.csv.
        /// </summary>
        private void OnUploadCompleted(object sender, RequestCompleteEventArgs e)
        {
            string FolderName = string.Empty;
            string fileName = string.Empty;
            string UserState = Convert.ToString(e.UserState);

            string[] parts = UserState.Split('|');
            string Distributor = string.Empty;

            if (parts.Length == 1)
            {
                FolderName = parts[0];
            }
            else if (parts.Length > 1)
            {
                FolderName = parts[0];
                fileName = parts[1];
                if (parts.Length > 2)
                {
                    Distributor = parts[2];
                }
            }

            // This local copy hides the field of the same name for the rest of the method.
            string Folder = this.Folder;
            // No answer, or any answer but OK, is a failure.
            if (e.HttpResponse?.StatusCode != HttpStatusCode.OK)
            {
                Utils.InserLogPharmarack(string.Format("Sync {0}: Async Exception: {1}", UserState, e.HttpResponse?.Content));
                // Convert.ToString of a null reply gives an empty string, so a missing reply
                // reaches this test without an exception and simply does not match.
                if (Convert.ToString(e.HttpResponse?.Content).ToLower().Contains(improperFile))
                {
                    // Improper files go to INVALID under the export root, even when the state
                    // names the statements subfolder.
                    CommonUtils.MoveFile(Folder, "INVALID", fileName);
                    CommonUtils.Archive(Folder + @"\INVALID");
                }
            }
            else
            {
                if (e.HttpResponse.StatusCode == HttpStatusCode.OK)
                {
                    Utils.InserLogPharmarack(string.Format("Sync {0}: Async Success!", UserState));
                    if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(Folder))
                    {
                        // Only the statements folder name is resolved under the export folder; any
                        // other name moves the file from the export root into its PROCESSD.
                        if (FolderName.Equals("statements", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CommonUtils.MoveFile(Path.Combine(Folder, FolderName), "PROCESSD", fileName);
                            CommonUtils.Archive(Path.Combine(Folder, FolderName) + @"\PROCESSD");
                        }
                        else
                        {
                            CommonUtils.MoveFile(Folder, "PROCESSD", fileName);
                            CommonUtils.Archive(Folder + @"\PROCESSD");
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Property names are in snake_case because they are serialised as they stand and become the
    /// JSON keys. All values, including prices and stock, are sent as strings.
    /// </summary>
    public class TPProductClass
    {
        public string token { get; set; }
        public string deleted { get; set; }
        public string upc { get; set; }
        public string product_code { get; set; }
        public string product_name { get; set; }
        public string product_pack { get; set; }
        public string company_name { get; set; }
        public string company_code { get; set; }
        public string division_name { get; set; }
        public string division_code { get; set; }
        public string pts { get; set; }
        public string ptr { get; set; }
        public string mrp { get; set; }
        public string hsn { get; set; }
        public string closing { get; set; }
    }
}
