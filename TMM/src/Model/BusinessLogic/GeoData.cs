/*
 * Manages geoid grid files for vertical adjustment. It seeds app storage with an embedded
 * coordinate-system XML and a default grid file, then keeps a process-wide list of geoid models
 * drawn from that XML plus any grid files found on disk. It also checks for and downloads newer
 * grid files from a server using bearer-token requests. The static cache sits behind one lock, and
 * every read of AvailableGeoidModels rescans storage before returning a copy. Downloads stream
 * into a .tmp file while feeding an MD5, then replace the grid file and write the hash beside it
 * as an .md5 sidecar, which GetGeoidHash also reads or creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml;
using TMM.Resx;
using TMM.Model.Data.VerticalAdjustment;
using Xamarin.Forms;

namespace TMM.Model.BusinessLogic
{
    /// <summary>
    /// Instances carry only the DownloadCancelled flag; the model cache and all file locations are
    /// static and shared by every instance.
    /// </summary>
    internal class GeoData
    {
        private const string coordinateSystemFilename = "CoordSystemDatabase.xml";
        /// <summary>
        /// This name is used twice: as the embedded resource "TMM." plus this name, copied into
        /// storage on first use, and as the key DefaultGeoidModel searches for.
        /// </summary>
        private const string defaultGeoidFilename = "ww15mgh.ggf";
        /// <summary>
        /// Both endpoints take the grid file name as a filename query parameter; the size endpoint
        /// answers with the byte count on its first line, which DownloadGeoidModelSize parses.
        /// </summary>
        private static string fileUrl => Constants.ServerUrl("https://api.brimeto.com:443/t/brimeto.com/coordinates/1.0/coordinatesystems/geodataFiles");
        private static string fileSizeUrl => Constants.ServerUrl("https://api.brimeto.com:443/t/brimeto.com/coordinates/1.0/coordinatesystems/geodataFiles/size");
        /// <summary>
        /// Sidecar extension applied with Path.ChangeExtension, so ww15mgh.ggf is paired with
        /// ww15mgh.md5 in the same folder.
        /// </summary>
        public const string HASH_EXTENSION = ".md5";
        
        /// <summary>
        /// Every read and write of geoidModelCache happens while holding this object.
        /// </summary>
        private static readonly object geoidModelCacheAccess = new object();
        /// <summary>
        /// Null until the first successful build; it stays null after a failed build, so the next
        /// call tries again.
        /// </summary>
        private static List<GeoidModel> geoidModelCache;
        /// <summary>
        /// Polled by the download loop between chunks; another thread sets it to true to stop, and
        /// each download resets it at the start.
        /// </summary>
        public bool DownloadCancelled;

        /// <summary>
        /// Resolved through the platform service, so this link may differ from the plain path under
        /// StorageLocation.
        /// </summary>
        public static string DefaultGeoidFullFilePath => DependencyService.Get<IOsSpecific>().GeoidFileLink(defaultGeoidFilename);
        
        /// <summary>
        /// Builds the cache from the XML once, then on every call scans storage for .ggf files not
        /// yet listed and appends them, all under the lock.
        /// </summary>
        public static void InitializeGeoidModelCacheIfNecessary()
        {
            lock (geoidModelCacheAccess)
            {
                if (geoidModelCache == null)
                {
                    try
                    {
                        // The copy must come first, because ExtractGeoidModels reads the XML from
                        // storage, not from the embedded resource.
                        CopyDefaultFilesFromResourceToFileSystemIfNecessary();
                        geoidModelCache = ExtractGeoidModels();
                    }
                    catch (Exception e)
                    {
                        // A failure leaves the cache null; the disk scan below then throws on the
                        // null and is logged too.
                        LOG.E("GeoData failed to load coordinate system", e);
                    }
                }
                try
                {
                    // File names already in the cache are excluded, so repeated calls append only
                    // grid files that are new on disk.
                    var filenames = geoidModelCache.Select(x => x.Filename).ToList();
                    var fileSystemGeoidModels = LoadFileSystemGeoids(filenames);
                    // LoadFileSystemGeoids is lazy, so the parsing and sidecar writing happen
                    // here, inside the lock.
                    geoidModelCache.AddRange(fileSystemGeoidModels);
                }
                catch (Exception e)
                {
                    LOG.E("GeoData failed to load coordinate system", e);
                }
            }
        }

        internal static string StorageLocation
        {
            get
            {
                // The folder is checked and created on each access, so callers can write into it
                // without checking first.
                var storageLocation = Path.Combine(DependencyService.Get<IOsSpecific>().StorageLocation, "GeoData");
                if (!Directory.Exists(storageLocation))
                {
                    Directory.CreateDirectory(storageLocation);
                }
                return storageLocation;
            }
        }

        /// <summary>
        /// Null when the default file is neither listed by the XML nor found by the disk scan.
        /// </summary>
        public GeoidModel DefaultGeoidModel => AvailableGeoidModels.FirstOrDefault(x => x.Filename.Equals(defaultGeoidFilename));

        public List<GeoidModel> AvailableGeoidModels
        {
            get
            {
                // Because of this call, grid files placed in storage since the previous read show
                // up in the returned list.
                InitializeGeoidModelCacheIfNecessary();
                lock (geoidModelCacheAccess)
                {
                    // Hands out a copy, so callers can enumerate it while another thread appends
                    // to the cache; an empty list while the cache could not be built.
                    return geoidModelCache?.ToList() ?? new List<GeoidModel>();
                }
            }
        }

        /// <summary>
        /// Except also removes duplicate names, and the suffix test ignores case: "A.GGF" and
        /// "b.ggf" pass, "b.md5" and "b.tmp" do not.
        /// </summary>
        private static IEnumerable<GeoidModel> LoadFileSystemGeoids(List<string> excludeFilenames)
        {
            var fileNames = Directory.GetFiles(StorageLocation, "*.*").Select(Path.GetFileName).Except(excludeFilenames).Where(s => s.ToUpperInvariant().EndsWith(".GGF"));
            foreach (var fileName in fileNames)
            {
                var path = Path.Combine(StorageLocation, fileName);
                // Files the parser returns null for are skipped and never listed.
                var parsed = GeoidGridfileParser.Parse(path);
                if (parsed != null)
                {
                    // Called only so the .md5 sidecar exists for every listed file; the returned
                    // hash is not used here.
                    GetGeoidHash(path);
                    // The display name comes from the grid file's own header, not from the XML.
                    yield return new GeoidModel { Name = parsed.ModelName, Filename = fileName };
                }
            }
        }

        /// <summary>
        /// Only missing files are written, so an existing copy in storage, including a downloaded
        /// replacement, is never overwritten.
        /// </summary>
        public static void CopyDefaultFilesFromResourceToFileSystemIfNecessary()
        {
            var coordinateSystemDatabase = Path.Combine(StorageLocation, coordinateSystemFilename);
            if (!File.Exists(coordinateSystemDatabase))
            {
                using (var embeddedStream = typeof(AppResources).GetTypeInfo().Assembly.GetManifestResourceStream("TMM.CoordSystemDatabase.xml"))
                {
                    using (var fileSystemStream = File.Create(coordinateSystemDatabase))
                    {
                        embeddedStream.CopyTo(fileSystemStream);
                    }
                }
            }

            var defaultGeoidModel = Path.Combine(StorageLocation, defaultGeoidFilename);
            if (!File.Exists(defaultGeoidModel))
            {
                using (var embeddedStream = typeof(AppResources).GetTypeInfo().Assembly.GetManifestResourceStream($"TMM.{defaultGeoidFilename}"))
                {
                    using (var fileSystemStream = File.Create(defaultGeoidModel))
                    {
                        embeddedStream.CopyTo(fileSystemStream);
                    }
                }

                // The sidecar is created only when the default file was just copied; an existing
                // copy keeps whatever sidecar it has.
                GetGeoidHash(defaultGeoidModel);
            }
        }
        
        /// <summary>
        /// Keeps only the Geoids entries whose Name is referenced by a Geoid element under
        /// ZoneGroups, or accepted by LegacyGeoidIsStillUsed; a blank file gives an empty list.
        /// </summary>
        private static List<GeoidModel> ExtractGeoidModels()
        {
            var xmlContents = File.ReadAllText(Path.Combine(StorageLocation, coordinateSystemFilename));
            if (string.IsNullOrWhiteSpace(xmlContents)) return new List<GeoidModel>();

            var xmlDocument = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the XML is
            // parsed.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xmlContents);
            var geoidsTree = xmlDocument.FirstChild.NextSibling;
            var zoneGroupsDoc = new XmlDocument();
            zoneGroupsDoc.XmlResolver = null;
            foreach (var zoneGroups in xmlDocument.GetElementsByTagName("ZoneGroups"))
            {
                // The inner XML is wrapped in a single root so it loads on its own; each LoadXml
                // replaces the previous content, so only the last ZoneGroups element's Geoid
                // entries are collected.
                zoneGroupsDoc.LoadXml("<ZoneGroups>" + ((XmlElement)zoneGroups).InnerXml + "</ZoneGroups>");
            }
            
            
            var fileNames = new List<string>();
            var geoidsElements = zoneGroupsDoc.GetElementsByTagName("Geoid");
            foreach (XmlElement geoid in geoidsElements)
            {
                // The Geoid text is a model name, matched against Name below and not against
                // GridFileName.
                fileNames.Add(geoid.InnerText);
            }
            fileNames = fileNames.Distinct().ToList();

            var modelList = new List<GeoidModel>();
            foreach (var geoids in xmlDocument.GetElementsByTagName("Geoids"))
            {
                // Each child is cast to XmlElement and read for its Name and GridFileName
                // children.
                foreach (XmlElement geoid in ((XmlElement)geoids).ChildNodes)
                {
                    var name = geoid["Name"].InnerText;
                    var filename = geoid["GridFileName"].InnerText;
                    // Example: zone groups reference "A" and "B", and Geoids lists A, C and
                    // "GEOID12B (Conus)"; this keeps A and the legacy entry and drops C.
                    if (fileNames.Contains(name) || LegacyGeoidIsStillUsed(name))
                        modelList.Add(new GeoidModel { Name = name, Filename = filename });
                }
            }
            return modelList;
        }

        public static bool LegacyGeoidIsStillUsed(string name)
        {
            // Exact, case-sensitive match, so this one model is listed even when no zone group
            // refers to it.
            return name == "GEOID12B (Conus)";
        }
        
        public bool IsGeoidModelDownloaded(GeoidModel model)
        {
            // Checks existence only; the hash and size are not checked.
            return File.Exists(model.AbsoluteFilePath);
        }
        
        /// <summary>
        /// True means no newer download is needed. It returns true when the file is absent, the
        /// device is offline, the server answers 304 or 404, no HTTP response arrives, or any other
        /// error occurs. It returns false only when the conditional request succeeds. The result is
        /// set from a pool thread through the TaskCompletionSource.
        /// </summary>
        public Task<bool> IsGeoidModelUpToDate(GeoidModel model)
        {
            if (!IsGeoidModelDownloaded(model))
            {
                return Task.FromResult(true);
            }

            if (!DependencyService.Get<IOsSpecific>().HasNetworkConnectivity)
            {
                return Task.FromResult(true);
            }

            var result = new TaskCompletionSource<bool>();
            Task.Run(() =>
            {
                try
                {
                    // The file's creation time becomes If-Modified-Since, so the server should
                    // answer with content only if its copy is newer.
                    var time = File.GetCreationTimeUtc(model.AbsoluteFilePath);
                    
                    var request = (HttpWebRequest)WebRequest.Create( fileUrl + "?filename=" + model.Filename);
                    var token = GetApplicationToken();
                    request.Headers.Add("Authorization: Bearer " + token);
                    request.IfModifiedSince = time;
                    // HttpWebRequest throws for non-success codes, so reaching the next line means
                    // a 2xx answer.
                    request.GetResponse();

                    // no exception so file definitely has been modified
                    result.SetResult(false);
                }
                catch (WebException ex)
                {
                    // A 304 arrives here as a WebException; a null code means no response at all,
                    // such as a failed connect. Any other code, for example 500, gives false.
                    var code = (ex.Response as HttpWebResponse)?.StatusCode;
                    result.SetResult(code == null || code == HttpStatusCode.NotModified || code == HttpStatusCode.NotFound);
                }
                catch (Exception e)
                {
                    LOG.E("Failed to check file modified", e);
                    // This includes the exception GetApplicationToken throws when the token
                    // refresh fails.
                    result.SetResult(true);
                }
            });
            return result.Task;
        }

        /// <summary>
        /// Refreshes the user token through the application model and returns the account's access
        /// token. On failure it throws with the refresh error text, and each caller's catch turns
        /// that into its fallback result.
        /// </summary>
        private string GetApplicationToken()
        {
            ApplicationModel applicationModel = DependencyService.Get<ApplicationModel>();
            bool bTokenOk = applicationModel.RefreshUserToken("YOUR-APPLICATION-ID", out string strErrorInformation);

            if (!bTokenOk)
            {
                LOG.D("GetApplicationToken - " + strErrorInformation);
                throw new Exception(strErrorInformation);
            }
            return applicationModel.CurrentUserAccount.AccessToken;
        }


        /// <summary>
        /// -1 stands for any failure: token refresh, the HTTP request, an empty reply (ReadLine
        /// gives null, and Parse throws) or a non-numeric first line.
        /// </summary>
        private async Task<long> DownloadGeoidModelSize(GeoidModel model)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(fileSizeUrl + "?filename=" + model.Filename);
                    var token = GetApplicationToken();
                    request.Headers.Add("Authorization: Bearer " + token);
                    using (var stream = request.GetResponse().GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream))
                        {
                            return long.Parse(streamReader.ReadLine());
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.E("Failed to get geoid model file size", e);
                    return -1;
                }
            });
        }

        /// <summary>
        /// Returns "success", "cancelled" or one of two failure texts. progress gets the bytes so
        /// far and the expected total; the first call runs on the caller's context and the later
        /// ones on a pool thread.
        /// </summary>
        public async Task<string> DownloadGeoidModel(GeoidModel model, Action<long, long> progress)
        {
            var filename = model.AbsoluteFilePath;   
            var hashFilename = Path.ChangeExtension(filename, HASH_EXTENSION);
            var tempFilename = Path.ChangeExtension(filename, ".tmp");
            // A leftover .tmp from an earlier interrupted run is removed so the new data does not
            // start from it.
            if (File.Exists(tempFilename))
            {
                File.Delete(tempFilename);
            }

            // get the filesize from the server before downloading
            var fileSize = await DownloadGeoidModelSize(model);
            if (fileSize == -1)
            {
                return "Failed to request file";
            }

            // Reports 0 of the total before any data arrives, so a progress bar can show the size
            // at once.
            progress.Invoke(0, fileSize);
            return await Task.Run(() =>
            {
                try
                {
                    // The reset comes first so that a flag left over from a previous cancel does
                    // not stop this download.
                    DownloadCancelled = false;
                    var request = (HttpWebRequest)WebRequest.Create(fileUrl + "?filename=" + model.Filename);
                    var token = GetApplicationToken();
                    request.Headers.Add("Authorization: Bearer " + token);
                    var response = request.GetResponse();
                    
                    // The hash is built over the same bytes as they are written, so the file never
                    // has to be read back to hash it.
                    var md5 = MD5.Create();
                    long totalData = 0;
                    var data = new byte[4096];
                    using (var stream = response.GetResponseStream())
                    {
                        using (var fileSystemStream = File.Create(tempFilename))
                        {
                            while (true)
                            {
                                if (DownloadCancelled)
                                {
                                    break;
                                }

                                // Read returns 0 only at the end of the response; until then each
                                // pass writes and hashes up to 4096 bytes.
                                var read = stream.Read(data, 0, data.Length);
                                if (read == 0)
                                {
                                    break;
                                }
                                fileSystemStream.Write(data, 0, read);

                                // A null output buffer means TransformBlock only updates the hash
                                // state.
                                md5.TransformBlock(data, 0, read, null, 0);

                                totalData += read;
                                // Example: after three full reads totalData is 12288, reported
                                // against the size fetched earlier; nothing caps totalData at that
                                // size.
                                progress.Invoke(totalData, fileSize);
                            }
                        }
                    }

                    // On cancel only the .tmp file is removed; the previous grid file and its .md5
                    // stay as they were.
                    if (DownloadCancelled)
                    {
                        if (File.Exists(tempFilename))
                        {
                            File.Delete(tempFilename);
                        }
                        return "cancelled";
                    }
                    
                    // The old file is deleted first because File.Move throws when the destination
                    // already exists.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                    if (File.Exists(tempFilename))
                    {
                        File.Move(tempFilename, filename);
                    }
                    // Finalising with an empty block completes the MD5 so that md5.Hash can be
                    // read.
                    md5.TransformFinalBlock(new byte[0], 0, 0);
                    if (File.Exists(hashFilename))
                    {
                        File.Delete(hashFilename);
                    }
                    // Replacing the sidecar makes GetGeoidHash return the hash of the new
                    // download.
                    File.WriteAllBytes(hashFilename, md5.Hash);

                    return "success";
                }
                catch (Exception e)
                {
                    LOG.E("Failed to download Geoid file", e);
                    if (File.Exists(tempFilename))
                    {
                        // On failure the partial .tmp file is dropped; the grid file and its .md5
                        // stay as they were.
                        File.Delete(tempFilename);
                    }
                    return "Failed to download Geoid file";
                }
            });
        }
        
        /// <summary>
        /// The caller owns the returned stream and must dispose it; the call throws
        /// InvalidOperationException when the file is absent.
        /// </summary>
        public Stream OpenGeoidModel(GeoidModel model)
        {
            var path = model.AbsoluteFilePath;
            if (!File.Exists(path))
            {
                throw new InvalidOperationException();
            }
            return File.OpenRead(path);
        }

        /// <summary>
        /// Hashes the file once and saves the result as the .md5 sidecar; later calls read the
        /// sidecar without hashing again, so it keeps its value if the grid file is changed outside
        /// DownloadGeoidModel. Throws when the grid file is absent.
        /// </summary>
        public static byte[] GetGeoidHash(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new InvalidOperationException();
            }
            var hashFilename = Path.ChangeExtension(filename, HASH_EXTENSION);
            if (!File.Exists(hashFilename))
            {
                var md5 = MD5.Create();
                using (var stream = File.OpenRead(filename))
                {
                    md5.ComputeHash(stream);
                }
                File.WriteAllBytes(hashFilename, md5.Hash);
                return md5.Hash;
            }
            return File.ReadAllBytes(hashFilename);
        }
    }

    /// <summary>
    /// Filename is a bare file name; both path properties are built from it on every read.
    /// </summary>
    public class GeoidModel
    {
        public string Name { get; set; }
        public string Filename { get; set; }
        /// <summary>
        /// FilePath is the platform link, while AbsoluteFilePath under StorageLocation is the path
        /// every file operation in GeoData uses.
        /// </summary>
        public string FilePath => DependencyService.Get<IOsSpecific>().GeoidFileLink(Filename);
        public string AbsoluteFilePath => Path.Combine(GeoData.StorageLocation, Filename);
    }
}
