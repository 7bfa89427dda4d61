/*
 * Stand-in for the CMS host: the sites ("applications") the host serves, each with its host URLs,
 * and the resolver that picks the site of the current request by its host name.
 */
using Microsoft.AspNetCore.Http;

namespace EPiServer.Applications;

public class Application
{
    public string Name { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}

public class ApplicationHost
{
    public Uri? Url { get; set; }
}

public interface IRoutableApplication
{
    IList<ApplicationHost> Hosts { get; }
}

public class Website : Application, IRoutableApplication
{
    public IList<ApplicationHost> Hosts { get; set; } = new List<ApplicationHost>();
}

public interface IApplicationRepository
{
    Task<IEnumerable<Application>> ListAsync();
}

public interface IApplicationResolver
{
    Application? GetByContext();
}

public class InMemoryApplicationRepository(IHttpContextAccessor accessor) : IApplicationRepository, IApplicationResolver
{
    public List<Application> Applications { get; } = new();

    public Task<IEnumerable<Application>> ListAsync() => Task.FromResult<IEnumerable<Application>>(Applications.ToList());

    /// <summary>The site whose host name matches the request, else the first site.</summary>
    public Application? GetByContext()
    {
        var host = accessor.HttpContext?.Request.Host.Host;
        return Applications.FirstOrDefault(a => a is IRoutableApplication r && r.Hosts.Any(h => h.Url?.Host == host))
               ?? Applications.FirstOrDefault();
    }
}
