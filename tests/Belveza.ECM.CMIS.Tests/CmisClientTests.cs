/*
 * Tests CmisClient against the file-system stub. Each test instance creates a temporary endpoint
 * directory that holds the repositories "alpha" (with a "Reports" folder) and "beta", points the
 * options at its file URI, and deletes the directory in Dispose. The tests cover repository
 * listing per binding, how Connect picks a repository, how EnsureFolder reuses or creates folders,
 * how Upload writes documents and picks MIME types, and how Dispose resets the cached session.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DotCMIS.Client;
using Xunit;

namespace Belveza.ECM.CMIS.Tests
{
    public sealed class CmisClientTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own fresh directory
        /// tree.
        /// </summary>
        private readonly string m_endpoint = Directory.CreateTempSubdirectory().FullName;
        private readonly CmisConnectionOptions m_options;

        public CmisClientTests()
        {
            Directory.CreateDirectory(Path.Combine(m_endpoint, "alpha", "Reports"));
            Directory.CreateDirectory(Path.Combine(m_endpoint, "beta"));
            // The stub turns this URI's local path back into the directory whose subdirectories
            // are the repositories.
            m_options = new CmisConnectionOptions { EndpointUrl = new Uri(m_endpoint).AbsoluteUri };
        }

        public void Dispose()
        {
            Directory.Delete(m_endpoint, true);
        }

        [Theory]
        [InlineData(CmisBinding.AtomPub)]
        [InlineData(CmisBinding.WebServices)]
        public void EachBindingListsTheRepositoriesAndReachesTheirFolders(CmisBinding binding)
        {
            m_options.Binding = binding;
            Assert.Equal(new[] { "alpha", "beta" }, new CmisClient(m_options).GetRepositories().Select(i => i.Id));
            // With no repository id this works in "alpha". Under the web services binding, the
            // stub's root folder throws unless the navigation and object service entries are
            // present, so this line also checks that the options supply them.
            Assert.Equal("b", new CmisClient(m_options).EnsureFolder("a/b").Name);
        }

        [Fact]
        public void ConnectChoosesTheRepositoryByIdIgnoringCaseElseTheFirst()
        {
            Assert.Equal("alpha", new CmisClient(m_options).Connect().GetRootFolder().Name);
            m_options.RepositoryId = "BETA";
            Assert.Equal("beta", new CmisClient(m_options).Connect().GetRootFolder().Name);
            m_options.RepositoryId = "gamma";
            // An unknown id is not replaced by the first repository. Like a blank endpoint, it
            // must end in InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new CmisClient(m_options).Connect());
            m_options.EndpointUrl = " ";
            Assert.Throws<InvalidOperationException>(() => new CmisClient(m_options).Connect());
        }

        [Fact]
        public void EnsureFolderReusesExistingFoldersIgnoringCaseAndCreatesTheMissingOnes()
        {
            CmisClient client = new CmisClient(m_options);
            // Leading, doubled and trailing separators of both kinds are skipped. "reports"
            // matches the existing "Reports", so only "2026" is created, as the next two lines
            // check.
            Assert.Equal("2026", client.EnsureFolder("/reports//2026\\").Name);
            Assert.Equal(new[] { "Reports" }, Directory.GetDirectories(Path.Combine(m_endpoint, "alpha")).Select(Path.GetFileName));
            Assert.True(Directory.Exists(Path.Combine(m_endpoint, "alpha", "Reports", "2026")));
            // A null path gives the root folder of the chosen repository.
            Assert.Equal("alpha", client.EnsureFolder(null).Name);
        }

        [Fact]
        public void UploadWritesTheDocumentIntoTheFolderPath()
        {
            CmisClient client = new CmisClient(m_options);
            // Only the file name part of the first argument names the document. A null MIME type
            // leads to "application/octet-stream".
            IDocument document = client.Upload("some/dir/note.txt", new MemoryStream(Encoding.UTF8.GetBytes("hello")), null, "a/b");
            Assert.Equal("note.txt", document.Name);
            Assert.Equal("application/octet-stream", document.ContentStreamMimeType);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(m_endpoint, "alpha", "a", "b", "note.txt")));
            // With no folder path the document goes into the repository root, and a MIME type that
            // is given is kept.
            Assert.Equal("text/plain", client.Upload("x.txt", new MemoryStream(), "text/plain").ContentStreamMimeType);
            Assert.Throws<ArgumentNullException>(() => client.Upload("y.txt", null, null));
        }

        [Fact]
        public void DisposeDropsTheCachedSessionSoTheNextAccessUsesTheCurrentOptions()
        {
            CmisClient client = new CmisClient(m_options);
            ISession first = client.Connect();
            m_options.RepositoryId = "beta";
            // Changing the options after Connect leaves the session as it was. Because the stub
            // builds new repository objects on each listing, Same proves the session is cached.
            Assert.Same(first, client.Session);
            client.Dispose();
            // After Dispose the next access reconnects, this time using RepositoryId "beta".
            Assert.Equal("beta", client.Session.GetRootFolder().Name);
        }
    }
}
