/*
 * Connects to a CMIS repository through DotCMIS, creates folder paths in it and uploads documents
 * into them. Every server call starts from CreateParameters, which turns the options into session
 * parameters. The session opens on the first read of Session and is reused afterwards.
 * GetRepositories makes its own factory call and opens no session. Upload resolves its folder
 * through EnsureFolder before storing the content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotCMIS;
using DotCMIS.Client;
using DotCMIS.Client.Impl;
using DotCMIS.Data;
using DotCMIS.Enums;

namespace Belveza.ECM.CMIS
{
    public sealed class CmisClient : IDisposable
    {
        private readonly CmisConnectionOptions m_options;
        /// <summary>
        /// Null until Session is first read, and null again after Dispose.
        /// </summary>
        private ISession m_session;

        public CmisClient(CmisConnectionOptions options)
        {
            m_options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Lazily opens the session on first access, so Connect, EnsureFolder and Upload all share
        /// one session until Dispose clears it.
        /// </summary>
        public ISession Session => m_session ?? (m_session = CreateSession());

        public IList<IRepository> GetRepositories()
        {
            return SessionFactory.NewInstance().GetRepositories(CreateParameters()).ToList();
        }

        public ISession Connect()
        {
            return Session;
        }

        public IFolder EnsureFolder(string path)
        {
            IFolder folder = Session.GetRootFolder();
            // Both slash kinds separate levels and empty segments are dropped, so "/a//b\c" walks
            // a, b, c, and a null or empty path returns the root folder.
            string[] parts = (path ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                // Names match case-insensitively, and the first matching child folder is used.
                IFolder child = folder.GetChildren().OfType<IFolder>().FirstOrDefault(i => string.Equals(i.Name, part, StringComparison.OrdinalIgnoreCase));
                if (child == null)
                {
                    // A missing level is created, and the next part is then looked up inside it.
                    child = folder.CreateFolder(new Dictionary<string, object> { [PropertyIds.ObjectTypeId] = BaseTypeId.CmisFolder.GetCmisValue(), [PropertyIds.Name] = part });
                }
                folder = child;
            }
            return folder;
        }

        public IDocument Upload(string fileName, Stream content, string mimeType, string folderPath = null)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            IFolder folder = EnsureFolder(folderPath);
            // Only the last segment of fileName is used as the name, and content.Length must be
            // readable, so the stream has to support Length.
            IContentStream contentStream = Session.ObjectFactory.CreateContentStream(Path.GetFileName(fileName), content.Length, mimeType ?? "application/octet-stream", content);
            return folder.CreateDocument(new Dictionary<string, object>
            {
                [PropertyIds.ObjectTypeId] = BaseTypeId.CmisDocument.GetCmisValue(),
                [PropertyIds.Name] = Path.GetFileName(fileName)
            }, contentStream, VersioningState.Major);
        }

        public void Dispose()
        {
            // Only drops the session reference, so a later read of Session opens a new one.
            m_session = null;
        }

        private ISession CreateSession()
        {
            IList<IRepository> repositories = SessionFactory.NewInstance().GetRepositories(CreateParameters());
            // A blank RepositoryId takes the first repository the server lists. Otherwise the id
            // is matched case-insensitively.
            IRepository repo = string.IsNullOrWhiteSpace(m_options.RepositoryId)
                ? repositories.FirstOrDefault()
                : repositories.FirstOrDefault(i => string.Equals(i.Id, m_options.RepositoryId, StringComparison.OrdinalIgnoreCase));
            if (repo == null) throw new InvalidOperationException("The CMIS repository was not found.");
            return repo.CreateSession();
        }

        private IDictionary<string, string> CreateParameters()
        {
            // A blank endpoint fails here, before any server call, for both GetRepositories and
            // session creation.
            if (string.IsNullOrWhiteSpace(m_options.EndpointUrl)) throw new InvalidOperationException("CMIS endpoint URL is required.");
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters[SessionParameter.BindingType] = BindingName(m_options.Binding);
            // Web Services takes the endpoint as the repository, navigation and object service
            // address, and any other binding treats it as the AtomPub URL.
            if (m_options.Binding == CmisBinding.WebServices)
                foreach (string service in new[] { SessionParameter.WebServicesRepositoryService, SessionParameter.WebServicesNavigationService, SessionParameter.WebServicesObjectService }) parameters[service] = m_options.EndpointUrl;
            else
                parameters[SessionParameter.AtomPubUrl] = m_options.EndpointUrl;
            if (!string.IsNullOrWhiteSpace(m_options.RepositoryId)) parameters[SessionParameter.RepositoryId] = m_options.RepositoryId;
            if (!string.IsNullOrWhiteSpace(m_options.UserName)) parameters[SessionParameter.User] = m_options.UserName;
            // Password is sent whenever it is non-null, even when empty, while a blank user name
            // is left out.
            if (m_options.Password != null) parameters[SessionParameter.Password] = m_options.Password;
            if (!string.IsNullOrWhiteSpace(m_options.AuthenticationProviderClass)) parameters["org.apache.chemistry.dotcmis.binding.auth.classname"] = m_options.AuthenticationProviderClass;
            return parameters;
        }

        private static string BindingName(CmisBinding binding)
        {
            switch (binding)
            {
                case CmisBinding.WebServices: return BindingType.WebServices;
                // Every value other than WebServices, including AtomPub, maps to the AtomPub
                // binding.
                default: return BindingType.AtomPub;
            }
        }
    }
}
