#define TRACE
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;

/// <summary>
/// Locates domain controllers.
/// </summary>
internal sealed class DomainControllerLocator
{
    /// <summary>
    /// Attempts to find a controller of the Domain specified.
    /// </summary>
    /// <param name="domainName">Name of the Domain to search for.</param>
    /// <param name="force">True to force online connection, False otherwise.</param>
    /// <returns>Name of the Domain Controller or an empty string if unsuccess.</returns>
    public static string FindDomainController(string domainName, bool force)
    {
        // Only a domain that cannot be found is caught and traced; other exceptions from the
        // lookup reach the caller.
        try
        {
            // With force set, the locator ignores its cached result and rediscovers the
            // controller; otherwise a cached controller may be returned.
            using (var controller = DomainController.FindOne(new DirectoryContext(DirectoryContextType.Domain, domainName), force ? LocatorOptions.ForceRediscovery : 0))
            {
                return controller.Name;
            }
        }
        catch (ActiveDirectoryObjectNotFoundException e)
        {
            Trace.TraceError(string.Format("ActiveDirectoryObjectNotFoundException: {0}", e.Message));
        }

        return string.Empty;
    }
}
