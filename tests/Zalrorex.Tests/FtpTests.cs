using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

namespace Zalrorex.Tests
{
    /// <summary>FTPClass against an FTP server on 127.0.0.1 that lets in one user, "logger" with password "s3cret".</summary>
    public class FtpTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under the temp path, named by a fresh GUID, so
        /// parallel tests never share served files; Dispose removes the whole folder.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "zalrorex-tests", Guid.NewGuid().ToString("N"));
        readonly ServiceProvider services;
        readonly string url;

        class OneUser : IMembershipProvider
        {
            /// <summary>
            /// Only "logger" with "s3cret" is let in, and anything else gets InvalidLogin. The
            /// identity is given an authentication type so that it counts as authenticated.
            /// </summary>
            public Task<MemberValidationResult> ValidateUserAsync(string user, string password) => Task.FromResult(user == "logger" && password == "s3cret"
                ? new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, user) }, "test")))
                : new MemberValidationResult(MemberValidationStatus.InvalidLogin));
        }

        public FtpTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "served"));
            // Binding to port 0 lets the OS pick a free port. The listener is stopped again so the
            // FTP server can bind that same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            services = new ServiceCollection()
                .Configure<DotNetFileSystemOptions>(o => o.RootPath = Path.Combine(root, "served"))
                .Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = port; })
                .AddFtpServer(b => b.UseDotNetFileSystem())
                .AddSingleton<IMembershipProvider, OneUser>()
                .BuildServiceProvider();
            // A constructor cannot await, so the server is started synchronously and is listening
            // before any test uploads.
            services.GetRequiredService<IFtpServerHost>().StartAsync(CancellationToken.None).Wait();
            url = "ftp://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            // The host comes from the provider, so it is stopped before the provider is disposed.
            // The folder is deleted last, after the server has let go of its files.
            services.GetRequiredService<IFtpServerHost>().StopAsync(CancellationToken.None).Wait();
            services.Dispose();
            Directory.Delete(root, true);
        }

        string Report()
        {
            var bytes = new byte[100_000];
            // A fixed seed of 6 makes the 100,000 bytes the same on every run.
            new Random(6).NextBytes(bytes);
            string path = Path.Combine(root, "freezer.hidmpl");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Theory]
        [InlineData("")]
        [InlineData("public_html/Zalrorex")]
        public void UploadSendsTheWholeFileAndReturnsTheServerStatus(string uploadDirectory)
        {
            string file = Report();
            // The upload directory must already exist on the server. With "" it is the served root
            // itself.
            Directory.CreateDirectory(Path.Combine(root, "served", uploadDirectory));
            string status = FTPClass.UploadFile(url, file, "logger", "s3cret", uploadDirectory);
            // "226 " is the standard FTP reply that closes a completed transfer.
            Assert.StartsWith("226 ", status);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(root, "served", uploadDirectory, "freezer.hidmpl")));
        }

        [Fact]
        public void WrongPasswordGivesTheServerRefusal()
        {
            var refused = Assert.Throws<WebException>(() => FTPClass.UploadFile(url, Report(), "logger", "wrong"));
            // NotLoggedIn is FTP reply 530.
            Assert.Equal(FtpStatusCode.NotLoggedIn, ((FtpWebResponse)refused.Response).StatusCode);
            Assert.False(File.Exists(Path.Combine(root, "served", "freezer.hidmpl")));
        }
    }
}
