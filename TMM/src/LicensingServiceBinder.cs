namespace TMM
{
    using System.Linq;
    using Brimeto.Licensing;
    using Brimeto.Tmm;

    // This class allows the rover to get license information through a service
    public class LicensingServiceBinder : ITMMServiceStub
    {
        private Android.Content.Context context;

        // We can just redirect invocation to the the TMM Service.
        public TMMService TMMService { get; }

        // Keep a dictionary of file hashes opened for remote consumption
        System.Collections.Generic.Dictionary<int, byte[]> geoidFileHashes = new System.Collections.Generic.Dictionary<int, byte[]>();

        // Keep a dictionary of file streams opened for remote consumption
        System.Collections.Generic.Dictionary<int, System.IO.Stream> geoidFileStreams = new System.Collections.Generic.Dictionary<int, System.IO.Stream>();

        public LicensingServiceBinder(Android.Content.Context context, TMMService tmmService)
        {
            TMMService = tmmService;
            this.context = context;
        }

        // Return the V2 IBrimetoIdentity SerialNumber, otherwise return null if not successful.
        public override string GetDeviceIdentifier()
        {
            try
            {
                return LicensingFactory.CreateV2Licensing(this.context).SerialNumber.Serial;
            }
            catch (System.Exception e)
            {
                LOG.E(nameof(LicensingServiceBinder) + "." + nameof(GetDeviceIdentifier), e);
            }
            return null;
        }

        public override LicenseGroupParcelable GetLicenseGroup(
            string appId, string tid)
        {
            if (!this.EnsureCallerIsAllowed(appId, tid))
                return null;

            try
            {
                var ti = LicensingFactory.CreateV2Licensing(this.context);
                var user = ti.Login(tid);
                var licenseGroup = ti.GetLicenseGroup(user, appId);
                var parcelable = new LicenseGroupParcelable() {
                    AppID = licenseGroup.AppID,
                    UserTID = licenseGroup.UserTID,
                    Issued = licenseGroup.Issued,
                    HasExpired = licenseGroup.HasExpired,
                    DaysSinceLastFetched = licenseGroup.DaysSinceLastFetched(),
                    DaysUntilExpired = licenseGroup.DaysUntilExpired(),
                    Expires = licenseGroup.Expires
                };
                foreach (var m in licenseGroup.Messages.Select(x => new LicenseV2MessageParcelable() {
                    Id = x.Id,
                    Source = x.Source,
                    Status = x.Status,
                    Error = x.Error,
                    Detail = x.Detail
                })) parcelable.Messages.Add(m);
                foreach (var l in licenseGroup.Licenses.Select(x => new LicenseInfoParcelable() {
                    Source = x.Source,
                    ProductId = x.ProductId,
                    Name = x.Name,
                    ShortName = x.ShortName,
                    HasExpired = x.HasExpired,
                    UTCExpiryDateTime = x.UTCExpiryDateTime,
                    Expires = x.Expires,
                    Type = x.Type,
                    DaysUntilExpired = x.DaysUntilExpired()
                })) parcelable.GetLicenses().Add(l);
                return parcelable;
            }
            catch (System.Exception e)
            {
                LOG.E(
                    nameof(LicensingServiceBinder) + "." + nameof(GetLicenseGroup),
                    e);
            }
            return null;
        }

        public override string GetEncryptedLicense(string appId, string tid)
        {
            if (!this.EnsureCallerIsAllowed(appId, tid))
                return null;

            try
            {
                var ti = LicensingFactory.CreateV2Licensing(this.context);
                var user = ti.Login(tid);
                return ti.GetJWE(user, appId);
            }
            catch (System.Exception e)
            {
                LOG.E(
                    nameof(LicensingServiceBinder) + "." +
                        nameof(GetEncryptedLicense),
                    e);
            }
            return null;
        }

        public override string GetLastModified(string appId, string tid)
        {
            if (!this.EnsureCallerIsAllowed(appId, tid))
            {
                return null;
            }

            try
            {
                var licensing = LicensingFactory.CreateV2Licensing(this.context);
                var brimetoUser = licensing.Login(tid);
                var licenseFileLastModified =
                    licensing.GetLastModified(brimetoUser, appId);
                // Since we know we're hardcoding the utc unit, hardcode it here.
                var epochDateTime = new System.DateTime(1970, 1, 1,
                    0, 0, 0,
                    System.DateTimeKind.Utc);
                // Transform it from the utc number, to millisecs, and add it to the epochDateTime
                var epochLicenseFileLastModified = epochDateTime.AddMilliseconds(
                    (double)licenseFileLastModified);
                // Send it to the next person as a strict format.
                return epochLicenseFileLastModified.ToString("R");
            }
            catch (System.Exception e)
            {
                LOG.E(
                    nameof(LicensingServiceBinder) + '.' +
                        nameof(GetLastModified),
                    e);
            }
            return null;
        }

        public override LicenseFeatureInfoParcelable GetLicenseFeature(
            string appId, string tid, string licenseInfoSource, string name)
        {
            if (!this.EnsureCallerIsAllowed(appId, tid))
                return null;

            try
            {
                var ti = LicensingFactory.CreateV2Licensing(this.context);
                var user = ti.Login(tid);
                var licenseGroup = ti.GetLicenseGroup(user, appId);
                var licenseInfo = licenseGroup.Licenses.Single(x =>
                    x.Source == licenseInfoSource);
                var feature = licenseInfo.GetLicenseFeature(name);
                if (feature is null)
                    return null;
                return new LicenseFeatureInfoParcelable() {
                    Name = feature.Name,
                    Data = feature.Data
                };
            }
            catch (System.Exception e)
            {
                LOG.E(
                    nameof(LicensingServiceBinder) + "." +
                        nameof(GetLicenseFeature),
                    e);
            }
            return null;
        }

        public override string GetUserName(string appId, string tid)
        {
            if (!this.EnsureCallerIsAllowed(appId, tid))
                return null;

            try
            {
                var ti = LicensingFactory.CreateV2Licensing(this.context);
                var user = ti.Login(tid);
                return user.Name;
            }
            catch (System.Exception e)
            {
                LOG.E(nameof(LicensingServiceBinder) + "." + nameof(GetUserName),
                    e);
            }
            return null;
        }

        public override bool DownloadLicense(string appId, string tid)
        {
            if (!this.EnsureCallerIsAllowed(appId, tid))
                return false;

            try
            {
                var ti = LicensingFactory.CreateV2Licensing(this.context);
                var user = ti.Login(tid);
                ti.DownloadLicense(user, appId);
                return true;
            }
            catch (System.Exception e)
            {
                LOG.E(
                    nameof(LicensingServiceBinder) + "." +
                       nameof(DownloadLicense),
                    e);
            }
            return false;
        }

        public override bool IsAppKnown(
            string appId, string tid, string packageName, string _unused_)
        {
            if (!this.EnsureCallerIsAllowed(appId, tid))
                return false;

            try
            {
                var ti = LicensingFactory.CreateV2Licensing(this.context);
                return ti.IsAppKnown(packageName);
            }
            catch (System.Exception e)
            {
                LOG.E(nameof(LicensingServiceBinder) + "." + nameof(IsAppKnown),
                    e);
            }
            return false;
        }

        public override string GetCorrectionSettings(string appId, string tid)
        {
            // Try and verify the caller is allowed to do this operation
            if (!this.EnsureCallerIsAllowed(appId, tid))
                return null;

            return InternetCorrectionDefn.GetCorrectionHubConfig(tid);
        }

        /// <summary>
        /// Opens a geoid file and prepares it for remote consumption over the bus
        /// </summary>
        /// <param name="filename">The name of the geoid file to be opened</param>
        /// <returns>An index value >= 0 when success. -1 if failure.</returns>
        public override int OpenGeoidFile(string appId, string tid, string filename)
        {
            // Try and verify the caller is allowed to do this operation
            if (!this.EnsureCallerIsAllowed(appId, tid))
                return -1;

            // Validate that the filename matches one of our geoid files.
            var geodData = new TMM.Model.BusinessLogic.GeoData();
            var geoidModel = geodData.AvailableGeoidModels.SingleOrDefault(x => x.Filename.Equals(filename, System.StringComparison.CurrentCultureIgnoreCase));
            if (geoidModel == null || !geodData.IsGeoidModelDownloaded(geoidModel))
                return -1;

            try
            {
                // Open the file
                var fileStream = geodData.OpenGeoidModel(geoidModel);

                // Get an index for the file
                int fileId = GetFreeGeoidFileIndex();

                // Save the stream and hash off for later remote consumption
                this.geoidFileStreams[fileId] = fileStream;
                this.geoidFileHashes[fileId] = TMM.Model.BusinessLogic.GeoData.GetGeoidHash(geoidModel.AbsoluteFilePath);

                // return the index as a success
                return fileId;
            }
            catch (System.Exception)
            {
                // IO errors, etc... don't map to any localized asset message...
                return -1;
            }
        }

        /// <summary>
        /// Reads a chunk of data from the specified geoid file, up to the specified length and offset
        /// </summary>
        /// <param name="file_id">The identifier of the geoid file returns as a successful call from OpenGeoidFile</param>
        /// <param name="length">The number of bytes to read</param>
        /// <param name="offset">The offset within the file to start reading from</param>
        /// <returns>A byte array of the requested file region</returns>
        public override byte[] GetGeoidFileData(int file_id, int length, long offset)
        {
            // If we don't really have such an isntance open, return nothing
            if (!this.geoidFileStreams.ContainsKey(file_id) || this.geoidFileStreams[file_id] == null)
            {
                return null;
            }

            var file = this.geoidFileStreams[file_id];

            // Make sure we're in a valid position for consumption
            if (offset != file.Position)
            {
                file.Seek(offset, System.IO.SeekOrigin.Begin);
            }

            // Accumulate the requested data or as much as we can get.
            byte[] data = new byte[length];
            int actualLength = file.Read(data, 0, length);
            if (actualLength > 0)
            {
                if (actualLength == length)
                {
                    return data;
                }
                else
                {
                    byte[] retData = new byte[actualLength];
                    System.Array.Copy(data, retData, actualLength);
                    return retData;
                }
            }

            // Otherwise return null
            return null;
        }

        /// <summary>
        /// Closes a geoid file previously returned by OpenGeoidFile
        /// </summary>
        /// <param name="file_id">The identifier of the geoid file returns as a successful call from OpenGeoidFile</param>
        public override void CloseGeoidFile(int file_id)
        {
            //  If we already have such an isntance open, close it down
            if (this.geoidFileStreams.ContainsKey(file_id) && this.geoidFileStreams[file_id] != null)
            {
                var file = this.geoidFileStreams[file_id];
                this.geoidFileStreams[file_id] = null;
                this.geoidFileHashes[file_id] = null;
                file.Dispose();
            }
        }

        /// <summary>
        /// Gets the size of the specified geoid file, if known, in bytes
        /// </summary>
        /// <param name="file_id">The identifier of the geoid file returns as a successful call from OpenGeoidFile</param>
        /// <returns>The size of the geoid file in bytes. -1 if failure.</returns>
        public override long GetGeoidFileSize(int file_id)
        {
            if (this.geoidFileStreams.ContainsKey(file_id) && this.geoidFileStreams[file_id] != null)
            {
                return this.geoidFileStreams[file_id].Length;
            }

            return -1;
        }

        /// <summary>
        /// Gets the checksum bytes of the specified file.
        /// </summary>
        /// <param name="file_id">The identifier of the geoid file returns as a successful call from OpenGeoidFile</param>
        /// <returns>A byte array containing SHA256 hash of the geoid file</returns>
        public override byte[] GetGeoidFileChecksum(int file_id)
        {
            if (this.geoidFileHashes.ContainsKey(file_id) && this.geoidFileHashes[file_id] != null)
            {
                return this.geoidFileHashes[file_id];
            }

            return null;
        }

        public override void Ping()
        {
        }

        private bool EnsureCallerIsAllowed(string appId, string tid)
        {
            // If the calling parameters don't match
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(tid))
                return false;

            return true;
        }

        private int GetFreeGeoidFileIndex()
        {
            // See if we have any gaps
            for (int i = 0; i < this.geoidFileStreams.Count; i++)
            {
                if (!this.geoidFileStreams.ContainsKey(i) || this.geoidFileStreams[i] == null)
                {
                    return i;
                }
            }

            // otherwise, return the first index off the end of the list
            return this.geoidFileStreams.Count;
        }
    }
}
