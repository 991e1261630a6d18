/*
 * Runs the update service end to end through a shared host fixture. Each test calls
 * UpdateService.svc and compares versions, downloads, fault messages and verification results with
 * the files under the host's web directory. Tests in the "Host" collection share one host and
 * don't run in parallel, so the test that rewrites the settings file must put it back afterwards.
 */
using System.IO;
using System.ServiceModel;
using Jalbeno.WCF.UpdateService.Contracts.DataContracts;
using Jalbeno.WCF.UpdateService.Contracts.MessageContracts;
using Jalbeno.WCF.UpdateService.Contracts.ServiceContracts;
using Xunit;

namespace Jalbeno.Tests
{
    [Collection("Host")]
    public class UpdateServiceTests
    {
        private readonly HostFixture m_host;

        public UpdateServiceTests(HostFixture host)
        {
            m_host = host;
        }

        private T Call<T>(System.Func<IUpdateService, T> call) => m_host.Call("UpdateService.svc", null, call);

        [Fact]
        public void ServesVersionFilesAndVerification()
        {
            Assert.Equal("4.2.1.0", Call(s => s.GetUpdateVersion().UpdateVersion));

            var (size, text) = Call(s =>
            {
                var response = s.GetUpdateFile(new GetUpdateFileRequest { FileName = "Client.txt" });
                // The stream is read to the end inside the lambda, so the whole body is consumed
                // before Call returns.
                return (response.FileSizeBytes, new StreamReader(response.FileByteStream).ReadToEnd());
            });
            Assert.Equal(File.ReadAllText(Path.Combine(m_host.WebDir, "Updates", "Client.txt")), text);
            // Byte size matches the character count only while the file holds single-byte text.
            Assert.Equal(text.Length, size);

            var verified = Call(s => s.VerifyUpdateFiles(new VerifyUpdateFilesRequest
            {
                UpdateFiles = new[] { new UpdateFile { FileName = "Client.txt" }, new UpdateFile { FileName = "Missing.dll", IsOptional = true } }
            }));
            Assert.True(verified.Success);
            // A missing file marked optional is left out of VerifiedFiles and does not make the
            // request fail.
            Assert.Equal(new[] { "Client.txt" }, verified.VerifiedFiles);
        }

        [Fact]
        public void MissingFilesFail()
        {
            // A name that climbs out of the update folder gets the same not-found fault as a
            // missing file.
            var fault = Assert.Throws<FaultException>(() => Call(s => s.GetUpdateFile(new GetUpdateFileRequest { FileName = "../Web.config" })));
            Assert.Equal("File '../Web.config' could not be found in update location or access denied.", fault.Message);

            var verified = Call(s => s.VerifyUpdateFiles(new VerifyUpdateFilesRequest
            {
                UpdateFiles = new[] { new UpdateFile { FileName = "Client.txt" }, new UpdateFile { FileName = "Missing.dll" } }
            }));
            Assert.False(verified.Success);
            // When a required file is missing, no partial list comes back.
            Assert.Null(verified.VerifiedFiles);
        }

        [Fact]
        public void WithoutUpdateLocationNothingIsServed()
        {
            var config = Path.Combine(m_host.WebDir, "Config", "settings.updateservice.config");
            var original = File.ReadAllText(config);
            try
            {
                // An empty appSettings block drops UpdateLocation. The version call then returns
                // null rather than a fault, while verification faults even for an empty file list.
                File.WriteAllText(config, "<configuration><appSettings /></configuration>");
                Assert.Null(Call(s => s.GetUpdateVersion().UpdateVersion));
                var fault = Assert.Throws<FaultException>(() => Call(s => s.VerifyUpdateFiles(new VerifyUpdateFilesRequest { UpdateFiles = new UpdateFile[0] })));
                Assert.Equal("UpdateLocation is not configured in settings.updateservice.config.", fault.Message);
            }
            finally
            {
                // Restores the settings so the other tests sharing this host see the normal
                // configuration.
                File.WriteAllText(config, original);
            }
        }
    }
}
