/*
 * Serves software updates over WCF in ASP.NET hosting: it reports the current update version,
 * returns a stream for one named update file, and checks a client's list of update files against
 * the update directory. Each operation resolves files against one update directory read from a
 * config file in the application's Config folder. The constructor reads that config file, and with
 * PerCall instancing this happens for every request. GetUpdateVersion answers with an empty
 * response when the directory is unset, while the other operations raise a fault through the
 * shared guard.
 */
using System.Collections.Generic;
using System.ServiceModel;
using ServiceModel = System.ServiceModel;
using System.ServiceModel.Activation;
using System.IO;
using System.Web.Hosting;
using System.Configuration;
using Common.Logging;
using Jalbeno.Framework.Authentication;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.UpdateService.Contracts.DataContracts;
using Jalbeno.WCF.UpdateService.Contracts.MessageContracts;
using Jalbeno.WCF.UpdateService.Contracts.ServiceContracts;
using Jalbeno.Update.Config;

namespace Jalbeno.WCF.UpdateService.Implementations {
    /// <summary>
    /// Each request gets a fresh instance, so no state is shared between calls.
    /// </summary>
    [ServiceBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        InstanceContextMode = InstanceContextMode.PerCall //instance context mode set to PerCall to prevent the service from being a singleton
    )]

    [AspNetCompatibilityRequirements(
        //Holds true if this service is to be hosted with Asp.Net
        RequirementsMode = AspNetCompatibilityRequirementsMode.Required
    )]
    public class UpdateService : IUpdateService {
        private readonly ILog m_log;
        private readonly UpdateServiceSettings m_settings;

        /// <summary>
        /// The log is supplied by the container's logging extension, and the settings are read
        /// here, so edits to the config file apply from the next call.
        /// </summary>
        public UpdateService(ILog log) {
            m_log = log;
            m_settings = LoadUpdateServiceSettings();
        }

        /// <summary>
        /// When the file is missing, UpdateLocation stays null, which every operation treats as
        /// unconfigured.
        /// </summary>
        private UpdateServiceSettings LoadUpdateServiceSettings() {
            var settings = new UpdateServiceSettings();

            string configPath = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, "Config", "settings.updateservice.config");
            if (File.Exists(configPath)) {
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = configPath };
                System.Configuration.Configuration appConfig = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                // The null-conditional leaves UpdateLocation null when the key is absent, instead
                // of throwing.
                settings.UpdateLocation = appConfig.AppSettings.Settings["UpdateLocation"]?.Value;
            }

            return settings;
        }

        [AllowAnonymous]
        public GetUpdateVersionResponse GetUpdateVersion() {
            // Unlike the other operations, an unset location gives an empty response rather than a
            // fault.
            if (string.IsNullOrEmpty(m_settings.UpdateLocation)) {
                return new GetUpdateVersionResponse();
            }

            var updateInfo = UpdateInfo.LoadFromFile(PathTools.GetFilePathWithinDirectory(m_settings.UpdateLocation, UpdateInfo.DefaultFileName), System.Text.Encoding.UTF8);
            return new GetUpdateVersionResponse() {
                UpdateVersion = updateInfo.UpdateVersion.ToString()
            };
        }

        [AllowAnonymous]
        public GetUpdateFileResponse GetUpdateFile(GetUpdateFileRequest request) {
            EnsureUpdateLocationIsSet();

            var fileInfo = new FileInfo(PathTools.GetFilePathWithinDirectory(m_settings.UpdateLocation, request.FileName));
            // FileInfo.Exists is also false when the process lacks permission, hence the wording
            // of the fault message.
            if (!fileInfo.Exists) {
                throw new FaultException($"File '{request.FileName}' could not be found in update location or access denied.");
            }

            // The opened stream is handed to WCF for transfer and is not disposed here.
            return new GetUpdateFileResponse() {
                FileByteStream = fileInfo.OpenRead(),
                FileSizeBytes = fileInfo.Length
            };
        }

        [AllowAnonymous]
        public VerifyUpdateFilesResponse VerifyUpdateFiles(VerifyUpdateFilesRequest request) {
            EnsureUpdateLocationIsSet();

            var verifiedFiles = new List<string>();
            // Example: with A required and present, B optional and missing, and C required and
            // missing, the loop stops at C with Success false; with only A and B it returns
            // Success true and VerifiedFiles [A].
            foreach (var updateFile in request.UpdateFiles) {
                if (File.Exists(PathTools.GetFilePathWithinDirectory(m_settings.UpdateLocation, updateFile.FileName))) {
                    verifiedFiles.Add(updateFile.FileName);
                } else if (!updateFile.IsOptional) {
                    return new VerifyUpdateFilesResponse() { Success = false };
                }
            }

            return new VerifyUpdateFilesResponse() {
                Success = true,
                VerifiedFiles = verifiedFiles
            };
        }

        /// <summary>
        /// WCF calls a public static Configure method for code-based service configuration.
        /// </summary>
        public static void Configure(ServiceConfiguration config) {
            Jalbeno.WCF.Common.Configuration.ConfigureServiceForHttp<IUpdateService>(config, Jalbeno.WCF.Common.Properties.Settings.Default);
        }

        private void EnsureUpdateLocationIsSet() {
            if (string.IsNullOrEmpty(m_settings.UpdateLocation)) {
                throw new FaultException("UpdateLocation is not configured in settings.updateservice.config.");
            }
        }

        private class UpdateServiceSettings {
            public string UpdateLocation { get; set; }
        }
    }
}
