/*
 * Uploads one local file to a CMIS repository from the command line. It needs an endpoint URL and
 * a file path, and it may also take a folder path and a repository id. It prints each repository
 * id before it uploads, then prints the uploaded document's name and MIME type. It exits with 2 on
 * bad usage, 1 on an InvalidOperationException and 0 on success.
 */
using System;
using System.IO;
using Belveza.ECM.CMIS;
using DotCMIS.Client;

if (args.Length < 2)
{
    Console.WriteLine("usage: Upload <endpoint-url> <file> [folder-path] [repository-id]");
    return 2;
}
CmisConnectionOptions options = new CmisConnectionOptions { EndpointUrl = args[0], RepositoryId = args.Length > 3 ? args[3] : null };
using (CmisClient client = new CmisClient(options))
{
    try
    {
        foreach (IRepository repository in client.GetRepositories())
        {
            Console.WriteLine("repository: " + repository.Id);
        }
        using (FileStream content = File.OpenRead(args[1]))
        {
            IDocument document = client.Upload(args[1], content, null, args.Length > 2 ? args[2] : null);
            Console.WriteLine("uploaded: " + document.Name + " (" + document.ContentStreamMimeType + ")");
        }
    }
    catch (InvalidOperationException e)
    {
        Console.Error.WriteLine(e.Message);
        return 1;
    }
}
return 0;
