// Stand-in for the DotCMIS client library and for a CMIS server, neither of which can be had here: see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotCMIS.Client;
using DotCMIS.Data;
using DotCMIS.Enums;

namespace DotCMIS
{
    public static class SessionParameter
    {
        public const string BindingType = "binding";
        public const string AtomPubUrl = "atompub.url";
        public const string WebServicesRepositoryService = "webservices.repository";
        public const string WebServicesNavigationService = "webservices.navigation";
        public const string WebServicesObjectService = "webservices.object";
        public const string RepositoryId = "repository.id";
        public const string User = "user";
        public const string Password = "password";
    }

    public static class BindingType
    {
        public const string AtomPub = "atompub";
        public const string WebServices = "webservices";
    }

    public static class PropertyIds
    {
        public const string ObjectTypeId = "cmis:objectTypeId";
        public const string Name = "cmis:name";
    }
}

namespace DotCMIS.Enums
{
    public enum BaseTypeId
    {
        CmisDocument,
        CmisFolder
    }

    public enum VersioningState
    {
        Major
    }

    public static class EnumExtensions
    {
        public static string GetCmisValue(this BaseTypeId value)
        {
            return value == BaseTypeId.CmisFolder ? "cmis:folder" : "cmis:document";
        }
    }
}

namespace DotCMIS.Data
{
    public interface IContentStream
    {
        string MimeType { get; }
        Stream Stream { get; }
    }
}

namespace DotCMIS.Client
{
    public interface ICmisObject
    {
        string Name { get; }
    }

    public interface IRepository
    {
        string Id { get; }
        ISession CreateSession();
    }

    public interface IObjectFactory
    {
        IContentStream CreateContentStream(string fileName, long length, string mimeType, Stream stream);
    }

    public interface ISession
    {
        IObjectFactory ObjectFactory { get; }
        IFolder GetRootFolder();
    }

    public interface IFolder : ICmisObject
    {
        IEnumerable<ICmisObject> GetChildren();
        IFolder CreateFolder(IDictionary<string, object> properties);
        IDocument CreateDocument(IDictionary<string, object> properties, IContentStream contentStream, VersioningState? versioningState);
    }

    public interface IDocument : ICmisObject
    {
        string ContentStreamMimeType { get; }
    }
}

namespace DotCMIS.Client.Impl
{
    public sealed class SessionFactory
    {
        public static SessionFactory NewInstance()
        {
            return new SessionFactory();
        }

        public IList<IRepository> GetRepositories(IDictionary<string, string> parameters)
        {
            // Unlike DotCMIS, which asks a CMIS server over the chosen binding, this stub reads
            // the endpoint URL's local path as a directory and makes one repository per
            // subdirectory, sorted ordinally.
            string key = parameters[SessionParameter.BindingType] == BindingType.WebServices ? SessionParameter.WebServicesRepositoryService : SessionParameter.AtomPubUrl;
            string endpoint = new Uri(parameters[key]).LocalPath;
            return Directory.GetDirectories(endpoint).OrderBy(i => i, StringComparer.Ordinal).Select(i => (IRepository)new Repository(i, key == SessionParameter.AtomPubUrl || parameters.ContainsKey(SessionParameter.WebServicesNavigationService) && parameters.ContainsKey(SessionParameter.WebServicesObjectService))).ToList();
        }
    }

    internal sealed class Repository : IRepository, ISession, IObjectFactory
    {
        private readonly string m_path;
        private readonly bool m_foldersReachable;

        public Repository(string path, bool foldersReachable)
        {
            m_path = path;
            m_foldersReachable = foldersReachable;
        }

        public string Id => Path.GetFileName(m_path);
        public IObjectFactory ObjectFactory => this;

        /// <summary>
        /// Returns the repository itself, so every call gives the same object, whereas DotCMIS
        /// opens a new session on each call.
        /// </summary>
        public ISession CreateSession()
        {
            return this;
        }

        public IFolder GetRootFolder()
        {
            if (!m_foldersReachable) throw new ArgumentException("No navigation or object service address is given.");
            return new Folder(m_path);
        }

        /// <summary>
        /// File name and length are dropped in this stub, while DotCMIS keeps both on the content
        /// stream it builds.
        /// </summary>
        public IContentStream CreateContentStream(string fileName, long length, string mimeType, Stream stream)
        {
            return new ContentStream(mimeType, stream);
        }
    }

    internal sealed class ContentStream : IContentStream
    {
        public ContentStream(string mimeType, Stream stream)
        {
            MimeType = mimeType;
            Stream = stream;
        }

        public string MimeType { get; }
        public Stream Stream { get; }
    }

    internal sealed class Folder : IFolder
    {
        private readonly string m_path;

        public Folder(string path)
        {
            m_path = path;
        }

        public string Name => Path.GetFileName(m_path);

        public IEnumerable<ICmisObject> GetChildren()
        {
            return Directory.GetDirectories(m_path).Select(i => (ICmisObject)new Folder(i)).Concat(Directory.GetFiles(m_path).Select(i => new Document(i, null))).ToList();
        }

        public IFolder CreateFolder(IDictionary<string, object> properties)
        {
            string path = ChildPath(properties);
            if (Directory.Exists(path)) throw new IOException("The folder already exists: " + path);
            return new Folder(Directory.CreateDirectory(path).FullName);
        }

        /// <summary>
        /// The versioning state is ignored here, unlike DotCMIS, which passes it to the server. The
        /// content is written to a local file that must not exist yet.
        /// </summary>
        public IDocument CreateDocument(IDictionary<string, object> properties, IContentStream contentStream, VersioningState? versioningState)
        {
            string path = ChildPath(properties);
            using (FileStream file = new FileStream(path, FileMode.CreateNew))
            {
                contentStream.Stream.CopyTo(file);
            }
            return new Document(path, contentStream.MimeType);
        }

        private string ChildPath(IDictionary<string, object> properties)
        {
            return Path.Combine(m_path, (string)properties[PropertyIds.Name]);
        }
    }

    internal sealed class Document : IDocument
    {
        public Document(string path, string mimeType)
        {
            Name = Path.GetFileName(path);
            ContentStreamMimeType = mimeType;
        }

        public string Name { get; }
        public string ContentStreamMimeType { get; }
    }
}
