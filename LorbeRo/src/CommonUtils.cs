/*
 * Static helpers shared across the program: configuration lookup, discovery of service addresses,
 * packing and unpacking of transfer bodies, conversion between tables and delimited text, date
 * shifting and file housekeeping. Outgoing bytes are Deflate-compressed and then 3DES-encrypted
 * with a fresh key and IV that travel, themselves encrypted, in request headers; the server-side
 * overload reads the same headers and undoes the steps in reverse order. WriteCSV shifts DateTime
 * values on a copy of the table before writing delimited lines, and ConvertByteArrayToDataTable
 * reads pipe-split lines back into string columns. The FileObject dictionary keeps streams open
 * between AddFileInCatch and RemoveFileFromCatch.
 */
using Ionic.Zip;
using log4net;
using Newtonsoft.Json;
using LorbeRo.Compression;
using LorbeRo.EdxUploads;
using LorbeRo.Encryption;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace LorbeRo
{
    public static class CommonUtils
    {
        /// <summary>
        /// Lives for the whole process: each stream added stays open until RemoveFileFromCatch
        /// closes it, and keys are compared exactly, so one file under two path spellings makes two
        /// entries.
        /// </summary>
        private static Dictionary<string, object> FileObject = new Dictionary<string, object>();
        private static readonly ILog log = LogManager.GetLogger(typeof(CommonUtils));
        /// <summary>
        /// Serializes GetSetting; nothing else locks on it.
        /// </summary>
        static object _syncObject = new object();
        /// <summary>
        /// Appends the trailing slash only to a non-empty value, so a missing EdxUrl setting comes
        /// back as an empty string.
        /// </summary>
        public static string GetBaseUrl()
        {
            string baseUrl = GetSetting("EdxUrl", "");
            if (!String.IsNullOrEmpty(baseUrl) && !baseUrl.EndsWith(@"/"))
            {
                baseUrl = baseUrl + "/";
            }
            log.InfoFormat("Prompt GetBaseUrl output {0}", baseUrl);
            return baseUrl;
        }
        public static string GetSmartBaseUrl()
        {
            string baseUrl = "http://api.central.example/";
            // The fixed address already ends with a slash, so this check leaves it unchanged.
            if (!baseUrl.EndsWith(@"/"))
            {
                baseUrl = baseUrl + "/";
            }
            return baseUrl;
        }
        public static string GetUrl(string Key, bool ForceHttp = true)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    HttpResponseMessage response;

                    string infoProUrl = "http://registry.central.example:9000/";
                    // These two keys are resolved by a different host from every other key.
                    if (Key == "PODownload" || Key == "POUpload")
                        infoProUrl = "http://orders.central.example:9000/";

                    client.BaseAddress = new Uri(infoProUrl);


                    String requestUri = string.Format("/api/HostRequest?appKey={0}", Key);

                    var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                    request.Headers.Add("Accept", "application/json");

                    // Result blocks the calling thread; a failed send surfaces as an exception
                    // that the catch below turns into the fallback address.
                    response = client.SendAsync(request).Result;

                    Utils.InserLog(string.Format("Prompt GetUrl response.StatusCode: {0}", response.StatusCode), "InfoSync");
                    string content = response.Content.ReadAsStringAsync().Result;
                    Utils.InserLog(string.Format("Prompt GetUrl Key: {0}, Content:{1}", Key, content), "InfoSync");

                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                    {
                        // The body is expected to be a JSON string literal; anything else makes
                        // the deserializer throw, which also leads to the fallback address.
                        string Url = Utils.ToString(JsonConvert.DeserializeObject<string>(content));
                        Utils.InserLog(string.Format("Prompt GetUrl Url: {0}, Key: {1}", Url, Key), "InfoSync");

                        if (!String.IsNullOrEmpty(Url))
                        {
                            if (Url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return Url;
                            }
                            else
                            {
                                if (!ForceHttp)
                                    return string.Format("http://{0}/", Url);
                                else
                                    return string.Format("https://{0}/", Url);
                            }
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("Prompt GetUrl Response StatusCode: {0}", response.StatusCode));
                    }
                }
            }
            catch (Exception ex)
            {
                log.InfoFormat("Prompt GetUrl Exception {0}", ex);
                return "http://sync.central.example/";
            }
        }
        /// <summary>
        /// Opens the config file beside the executable on every call, so edits are seen without a
        /// restart; a value that is missing, empty or whitespace yields the default Value.
        /// </summary>
        public static string GetSetting(string key, string Value = "")
        {
            lock (_syncObject)
            {
                {
                    Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PromptERP.exe.config") }, ConfigurationUserLevel.None);
                    if (!String.IsNullOrWhiteSpace(Utils.ToString(config.AppSettings.Settings[key]?.Value)))
                        return Utils.ToString(config.AppSettings.Settings[key]?.Value);
                    else
                        return Value;
                }
            }
        }
        public static void SetVersion(EdxUploads.EdxUploads uploads)
        {
            // Tags the request with the running application's product version.
            uploads.Headers.Add("X-Source", string.Format("InfoSync-{0}", Application.ProductVersion));

        }
        #region Client
        /// <summary>
        /// Order matters: the server-side overload decrypts first and decompresses second, so the
        /// body is compressed before it is encrypted. A new 3DES key and IV are made on each call
        /// and sent in headers after encryption with a fixed password, so each body can be read
        /// back only together with its own headers.
        /// </summary>
        public static byte[] GetProcessedByteArray(EdxUploads.EdxUploads request, byte[] Content)
        {
            using (MemoryStream ms = new MemoryStream(Content))
            {
                request.Headers.Add("X-CY_COMPRESSION_SUPPORTED", "true");
                request.Headers.Add("X-CY_COMPRESSION_ENABLED", "true");
                // The method travels as its numeric enum value, which Enum.Parse on the receiving
                // side accepts.
                request.Headers.Add("X-CY_COMPRESSION_METHOD", ((int)CompressionMethod.DeflateStream).ToString());

                Stream compressedStream = CompressionHelper.Compress(ms, CompressionMethod.DeflateStream);

                #region Encrypt Data

                System.Security.Cryptography.SymmetricAlgorithm alg = CryptoTools.CreateSymmetricCryptoProvider("3DES");
                request.Headers.Add("X-CY_SHARED_KEY", EncryptDecryptTool.Encrypt(Convert.ToBase64String(alg.Key), "<SHARED_KEY_PASSWORD>"));
                request.Headers.Add("X-CY_SHARED_IV", EncryptDecryptTool.Encrypt(Convert.ToBase64String(alg.IV), "<SHARED_KEY_PASSWORD>"));
                Stream encryptedCompressedStream = CryptoTools.GetEncryptedStream(compressedStream, alg);

                byte[] buffer = new byte[encryptedCompressedStream.Length];
                encryptedCompressedStream.Read(buffer, 0, buffer.Length);
                return buffer;
                #endregion

            }


        }
        #endregion
        #region Client
        /// <summary>
        /// Same steps and headers as the EdxUploads overload, applied to a SmartUploads request.
        /// </summary>
        public static byte[] GetProcessedByteArray(EdxUploads.SmartUploads request, byte[] Content)
        {
            using (MemoryStream ms = new MemoryStream(Content))
            {
                request.Headers.Add("X-CY_COMPRESSION_SUPPORTED", "true");
                request.Headers.Add("X-CY_COMPRESSION_ENABLED", "true");
                request.Headers.Add("X-CY_COMPRESSION_METHOD", ((int)CompressionMethod.DeflateStream).ToString());

                Stream compressedStream = CompressionHelper.Compress(ms, CompressionMethod.DeflateStream);

                #region Encrypt Data

                System.Security.Cryptography.SymmetricAlgorithm alg = CryptoTools.CreateSymmetricCryptoProvider("3DES");
                request.Headers.Add("X-CY_SHARED_KEY", EncryptDecryptTool.Encrypt(Convert.ToBase64String(alg.Key), "<SHARED_KEY_PASSWORD>"));
                request.Headers.Add("X-CY_SHARED_IV", EncryptDecryptTool.Encrypt(Convert.ToBase64String(alg.IV), "<SHARED_KEY_PASSWORD>"));
                Stream encryptedCompressedStream = CryptoTools.GetEncryptedStream(compressedStream, alg);

                byte[] buffer = new byte[encryptedCompressedStream.Length];
                encryptedCompressedStream.Read(buffer, 0, buffer.Length);
                return buffer;
                #endregion

            }


        }
        #endregion
        #region Server
        /// <summary>
        /// Reverses the client steps using the response headers: decryption only when both the key
        /// and IV headers are present, then decompression only when X-CY_COMPRESSION_ENABLED reads
        /// as true. Without those headers the bytes pass through unchanged.
        /// </summary>
        public static byte[] GetProcessedByteArray(byte[] Content, System.Net.Http.Headers.HttpResponseHeaders Headers)
        {
            byte[] array = null;
            using (MemoryStream memoryStream = new MemoryStream(Content))
            {
                Stream stream = memoryStream;

                if (Headers.Contains("X-CY_SHARED_KEY") && Headers.Contains("X-CY_SHARED_IV"))
                {
                    System.Security.Cryptography.SymmetricAlgorithm cryptoProvider = CryptoTools.CreateSymmetricCryptoProvider("3DES");

                    IEnumerable<string> args;
                    Headers.TryGetValues("X-CY_SHARED_KEY", out args);
                    string key = args.First();
                    Headers.TryGetValues("X-CY_SHARED_IV", out args);
                    string iv = args.First();


                    // Key and IV arrive Base64-encoded and then encrypted with the same fixed
                    // password the client used, so they are decrypted before FromBase64String.
                    cryptoProvider.Key = Convert.FromBase64String(EncryptDecryptTool.Decrypt(key, "<SHARED_KEY_PASSWORD>"));
                    cryptoProvider.IV = Convert.FromBase64String(EncryptDecryptTool.Decrypt(iv, "<SHARED_KEY_PASSWORD>"));
                    stream = CryptoTools.GetDecryptedStream(memoryStream, cryptoProvider);
                }

                #region Decompress Data

                IEnumerable<string> headerValues;
                string compressionEnabledHeader = ""; if (Headers.TryGetValues("X-CY_COMPRESSION_ENABLED", out headerValues)) compressionEnabledHeader = headerValues.First();
                string compressionMethodHeader = ""; if (Headers.TryGetValues("X-CY_COMPRESSION_METHOD", out headerValues)) compressionMethodHeader = headerValues.First();

                if (Headers.Contains("X-CY_COMPRESSION_ENABLED") && Utils.ToBoolean(compressionEnabledHeader))
                {
                    object obj = null;
                    if (!string.IsNullOrEmpty(compressionMethodHeader))
                    {
                        // A numeric value such as the client sends, or a member name, parses;
                        // other text makes Enum.Parse throw, and an absent method header falls
                        // back to DeflateStream.
                        obj = Enum.Parse(typeof(CompressionMethod), compressionMethodHeader);
                    }
                    stream = CompressionHelper.Decompress(stream, (obj != null && obj is CompressionMethod) ? (CompressionMethod)obj : CompressionMethod.DeflateStream);
                }
                #endregion

                array = new byte[stream.Length];
                stream.Read(array, 0, array.Length);
                stream = null;
            }
            // Forces a full garbage collection on every call.
            GC.Collect();
            return array;
        }
        #endregion

        /// <summary>
        /// Reads pipe-separated text: the first non-blank line gives the column names and every
        /// later non-blank line one row, while blank or whitespace-only lines are skipped without
        /// counting. All columns are strings. Null input gives an empty table; a line with more
        /// fields than columns, or a repeated column name, throws and is rethrown as a plain
        /// Exception carrying only the message.
        /// </summary>
        public static DataTable ConvertByteArrayToDataTable(byte[] byteArray)
        {
            DataTable dataTable = new DataTable();
            if (byteArray == null) return dataTable;
            string line;
            int i = 0;
            try
            {
                using (StreamReader streamReader = new StreamReader(new MemoryStream(byteArray)))
                {
                    while ((line = streamReader.ReadLine()) != null)
                    {
                        if (!String.IsNullOrEmpty(line.Trim()))
                        {
                            // Fields are neither trimmed nor unquoted, and a line with fewer
                            // fields than columns leaves the rest null.
                            List<object> rowValues = line.Split('|').ToList<object>();
                            if (i == 0)
                            {
                                foreach (object rowValue in rowValues)
                                {
                                    dataTable.Columns.Add(Convert.ToString(rowValue));
                                }
                            }
                            else if (i > 0)
                            {
                                DataRow row = dataTable.NewRow();
                                int x = 0;
                                foreach (object rowValue in rowValues)
                                {
                                    row[x] = rowValue;
                                    x++;
                                }
                                dataTable.Rows.Add(row);
                            }
                            i++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Convert Byte[] to DataTable : {0}", ex.Message));
            }
            return dataTable;
        }
        /// <summary>
        /// The destination is path, then folder, then the file's name. An existing destination is
        /// deleted first, even when the source is missing, and the target folder must already
        /// exist; EnsureFolder can create it.
        /// </summary>
        public static void MoveFile(string path, string folder, string file)
        {
            string destinationFile = Path.Combine(Path.Combine(path, folder), Path.GetFileName(file));
            if (File.Exists(destinationFile)) File.Delete(destinationFile);
            if (File.Exists(file)) File.Move(file, destinationFile);
        }

        /// <summary>
        /// The delimiter comes from the delimiter setting, falling back to a pipe when absent or
        /// empty, and a header line is always written.
        /// </summary>
        public static string WriteCSV(DataTable dt, string fileName)
        {
            string delimiter = "|";
            if (!string.IsNullOrEmpty(GetSetting("delimiter", delimiter)))
                delimiter = GetSetting("delimiter", delimiter);
            if (string.IsNullOrEmpty(delimiter)) delimiter = "|";
            return WriteCSV(dt, fileName, delimiter, true);
        }
        public static string WriteCSV(DataTable dt, string fileName, string delimiter, bool IsWriteHeader = true)
        {
            if (string.IsNullOrEmpty(delimiter)) delimiter = "|";

            // The shift is made on a copy, so the caller's table keeps its values.
            dt = dt.Copy();
            AdjustDSTimeZone(dt);

            List<string> rows = new List<string>();
            string row = "";
            if (IsWriteHeader)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    row += dc.ColumnName;
                    row += delimiter;
                }
                // Cuts from the last occurrence of the delimiter's first character to the end,
                // which removes exactly the trailing delimiter when the delimiter is one character
                // long.
                if (row.LastIndexOf(delimiter[0]) >= 0) row = row.Remove(row.LastIndexOf(delimiter[0]));
                // Line breaks are removed so each record stays on one line.
                row = row.Replace("\n", "");
                row = row.Replace("\r", "");

                rows.Add(row);
            }
            var i = 0;
            foreach (DataRow item in dt.Rows)
            {
                row = "";
                i++;
                foreach (var valueObject in item.ItemArray)
                {
                    // en-GB formatting writes DateTime values day first and decimals with a point,
                    // whatever the machine culture.
                    row += System.Convert.ToString(valueObject, new System.Globalization.CultureInfo("en-GB"));
                    row += delimiter;
                }
                if (row.LastIndexOf(delimiter[0]) >= 0) row = row.Remove(row.LastIndexOf(delimiter[0]));
                row = row.Replace("\n", "");
                row = row.Replace("\r", "");
                rows.Add(row);
            }
            if (!String.IsNullOrEmpty(fileName))
            {
                // A relative name is placed under the application folder, which is created if
                // needed; with an empty name nothing is written and only the text is returned.
                fileName = RootFileNameAndEnsureTargetFolderExists(fileName);
                File.WriteAllLines(fileName, rows.ToArray());
            }
            // The returned text joins lines with CRLF and has no trailing line break, unlike the
            // written file.
            return string.Join("\r\n", rows);
        }
        public static void AdjustDSTimeZone(DataTable datatable)
        {
            // A table without a DataSet is added to a new one and stays in it; a table already in
            // a DataSet has every table of that set shifted, not only itself.
            DataSet dataSet;
            if (datatable.DataSet == null)
            {
                dataSet = new DataSet();
                dataSet.Tables.Add(datatable);
            }
            else
                dataSet = datatable.DataSet;

            AdjustDSTimeZone(dataSet);
        }
        /// <summary>
        /// Shifts each DateTime value of every table while keeping each row's state. Unchanged rows
        /// are accepted again after the change; deleted rows are first restored, because a deleted
        /// row's values cannot be read or written, then shifted, accepted and deleted again.
        /// </summary>
        public static void AdjustDSTimeZone(DataSet dataSet)
        {
            foreach (DataTable dTable in dataSet.Tables)
            {
                DataColumnCollection columnCollection = dTable.Columns;
                // Only the first columnCount entries are filled; the rest stay zero and are never
                // read.
                int[] columnNumbers = new int[columnCollection.Count];
                int columnCount = 0;

                for (int i = 0; i < columnCollection.Count; i++)
                {
                    if (columnCollection[i].DataType == typeof(DateTime))
                    {
                        columnNumbers[columnCount] = i;
                        columnCount++;
                    }
                }

                foreach (DataRow row in dTable.Rows)
                {
                    switch (row.RowState)
                    {
                        case DataRowState.Unchanged:
                            AdjustDateTimeValues(row, columnNumbers, columnCount);
                            row.AcceptChanges();
                            break;
                        case DataRowState.Added:
                            AdjustDateTimeValues(row, columnNumbers, columnCount);
                            break;
                        case DataRowState.Modified:
                            AdjustDateTimeValues(row, columnNumbers, columnCount);
                            break;
                        case DataRowState.Deleted:
                            row.RejectChanges();
                            AdjustDateTimeValues(row, columnNumbers, columnCount);
                            row.AcceptChanges();
                            row.Delete();
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Moves each non-null value by the gap between a fixed +5:30 offset and the machine's
        /// offset at that value. On a machine at +1:00 the gap is +4:30, so 10:00 becomes 14:30; at
        /// +5:30 nothing changes. Applying it twice to the same rows shifts them twice.
        /// </summary>
        private static void AdjustDateTimeValues(DataRow row, int[] ColumnNumbers, int columnCount)
        {
            long clientTicks = new TimeSpan(5, 30, 0).Ticks;
            for (int i = 0; i < columnCount; i++)
            {
                int columnNumber = ColumnNumbers[i];
                if (row[columnNumber] != DBNull.Value)
                {
                    var difference = new TimeSpan(clientTicks - TimeZone.CurrentTimeZone.GetUtcOffset((DateTime)row[columnNumber]).Ticks);
                    DateTime dtValue = (DateTime)row[columnNumber];
                    DateTime newDtValue = dtValue.Add(difference);
                    row[columnNumber] = newDtValue;
                }
            }
        }
        /// <summary>
        /// Moves every non-zip file created before today into a zip in the same folder named after
        /// the file's creation date as yyyyMMdd, then deletes the file; files created today stay.
        /// Afterwards zips whose own creation date is more than seven days before today are
        /// deleted, so one created eight days ago goes and one created seven days ago stays.
        /// </summary>
        public static void Archive(string path)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            foreach (string file in Directory.GetFiles(path))
            {
                FileInfo fileinfo = new FileInfo(file);
                if (fileinfo.Exists && !fileinfo.Extension.Equals(".zip", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (fileinfo.CreationTime.Date < DateTime.Now.Date)
                    {
                        String archiveZipName = string.Format("{0}.zip", fileinfo.CreationTime.Date.ToString("yyyyMMdd"));
                        using (ZipFile zippedFile = new ZipFile(Path.Combine(path, archiveZipName)))
                        {
                            // An older entry of the same name is removed first so AddFile does not
                            // fail on a duplicate.
                            var removedEntry = zippedFile[fileinfo.Name];
                            if (removedEntry != null)
                                zippedFile.RemoveEntry(removedEntry);
                            zippedFile.AddFile(fileinfo.FullName, "\\");
                            zippedFile.Save();
                        }
                        // The source is deleted only after Save returns, so a failed save leaves
                        // it in place and the exception propagates.
                        fileinfo.Delete();
                    }
                }
            }
            foreach (string file in Directory.GetFiles(path, "*.zip"))
            {
                FileInfo fileinfo = new FileInfo(file);
                if (fileinfo.Exists && fileinfo.Extension.Equals(".zip", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (fileinfo.CreationTime.Date < DateTime.Now.Date.AddDays(-7))
                    {
                        fileinfo.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the stream open under the file name until RemoveFileFromCatch; a name already
        /// present is logged and ignored, leaving the new stream with the caller.
        /// </summary>
        public static void AddFileInCatch(string file, System.IO.FileStream fs)
        {
            try
            {
                FileObject.Add(file, fs);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception: During Catch File {0}, Eexcption:{1}", file, ex);
            }
        }
        public static void RemoveFileFromCatch(string file)
        {
            try
            {
                // A missing key yields the default pair with a null Value, so nothing happens; an
                // entry stored with a null stream is likewise never removed.
                var fsKey = FileObject.Where(x => x.Key == file).FirstOrDefault();
                if (fsKey.Value != null)
                {
                    (fsKey.Value as System.IO.FileStream).Close();
                    FileObject.Remove(file);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception: During Release  File {0}, Eexcption:{1}", file, ex);
            }
        }
        /// <summary>
        /// A relative name is rooted at the application base directory, and the containing
        /// directory is created even for callers that only read, such as FileUnused and
        /// CSVtoDataTable.
        /// </summary>
        public static string RootFileNameAndEnsureTargetFolderExists(string fileName)
        {
            string calculatedFilename = fileName;
            if (!Path.IsPathRooted(calculatedFilename))
                calculatedFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, calculatedFilename);

            string directory = Path.GetDirectoryName(calculatedFilename);
            if (!String.IsNullOrEmpty(directory))
                if (!Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
            return calculatedFilename;
        }

        /// <summary>
        /// True only for a non-empty path to an existing directory.
        /// </summary>
        public static bool FolderExist(string folder, string nonExistText = null)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return false;
            }
            return true;
        }

        public static void EnsureFolder(string path, string folder)
        {
            if (!Directory.Exists(Path.Combine(path, folder))) Directory.CreateDirectory(Path.Combine(path, folder));
        }

        /// <summary>
        /// Tries an exclusive read open; any failure, including a missing file or denied access,
        /// returns false, so false does not only mean the file is in use.
        /// </summary>
        public static bool FileUnused(string fileName)
        {
            try
            {
                using (Stream stream = File.Open(RootFileNameAndEnsureTargetFolderExists(fileName), FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the whole file into a table named Table1, since a new DataTable has an empty name;
        /// rowStart 0 with rowCount -1 keeps every row after the optional header.
        /// </summary>
        public static DataTable CSVtoDataTable(string fileName, char Sepretor = ',', bool Headerrow = true)
        {
            DataTable dataTable = null;
            string TableName = "Table1";
            if (dataTable == null) dataTable = new DataTable();
            if (!string.IsNullOrEmpty(dataTable.TableName)) TableName = dataTable.TableName;
            fileName = RootFileNameAndEnsureTargetFolderExists(fileName);
            using (var csv = new CSVReader(new FileInfo(fileName), Sepretor))
            {
                dataTable = csv.CreateDataTable(Headerrow, 0, -1);
                dataTable.TableName = TableName;
            }
            return dataTable;

        }
        /// <summary>
        /// Edits the given table in place and returns it. In string columns every character outside
        /// printable ASCII, space through tilde, is removed, which also drops tabs, line breaks and
        /// accented letters, and then every pipe, the default delimiter of WriteCSV. Null values
        /// read as empty and stay untouched.
        /// </summary>
        public static DataTable RemoveInvalids(DataTable dt)
        {
            Regex nonPrintableRegex = new Regex(@"[^ -~]", RegexOptions.Compiled);
            Regex pipeRegex = new Regex(@"[|]", RegexOptions.Compiled);
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    if (dc.DataType == typeof(string))
                    {
                        string value = string.Format("{0}", row[dc]);
                        if (nonPrintableRegex.IsMatch(value))
                        {
                            row[dc] = nonPrintableRegex.Replace(value, "");
                        }
                        value = string.Format("{0}", row[dc]);
                        if (pipeRegex.IsMatch(value))
                        {
                            row[dc] = pipeRegex.Replace(value, "");
                        }
                    }


                }
            }
            // Marks every row Unchanged, which also commits pending deletions and clears Added or
            // Modified states set before the call.
            dt.AcceptChanges();
            return dt;
        }
    }
}
