/*
 * Stand-in for the CMS host: visitor groups. A group has one criterion, a test on the request;
 * the host's middleware hands every group that the request matches to each registered statistic
 * repository.
 */
using Microsoft.AspNetCore.Http;

namespace EPiServer.Personalization.VisitorGroups;

public class VisitorGroup
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A group here holds one delegate tested on the request, while the platform's visitor groups
    /// hold a list of criterion models with their settings.
    /// </summary>
    public Func<HttpContext, bool> Criterion { get; set; } = _ => false;
}

public interface IVisitorGroupRepository
{
    VisitorGroup? Load(Guid id);
}

public interface IVisitorGroupStatisticRepository
{
    void AddStatistic(Guid identity, HttpContext httpContext);

    void DeleteStatistics(IEnumerable<Guid> identities);
}

public interface IVisitorGroupsStatisticsLoggerRegistry
{
    void Register(IVisitorGroupStatisticRepository repository);

    void Unregister(IVisitorGroupStatisticRepository repository);
}

public class InMemoryVisitorGroups : IVisitorGroupRepository, IVisitorGroupsStatisticsLoggerRegistry
{
    private readonly List<IVisitorGroupStatisticRepository> _loggers = new();

    public List<VisitorGroup> Groups { get; } = new();

    public VisitorGroup? Load(Guid id) => Groups.FirstOrDefault(g => g.Id == id);

    public void Register(IVisitorGroupStatisticRepository repository) => _loggers.Add(repository);

    public void Unregister(IVisitorGroupStatisticRepository repository) => _loggers.RemoveAll(r => r.GetType() == repository.GetType());

    public void LogMatches(HttpContext context)
    {
        foreach (var group in Groups.Where(g => g.Criterion(context)))
        {
            foreach (var logger in _loggers.ToList())
            {
                logger.AddStatistic(group.Id, context);
            }
        }
    }
}
