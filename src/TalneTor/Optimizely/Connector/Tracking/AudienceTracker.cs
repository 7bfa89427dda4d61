/*
 * Tracks, for each request, the names of the visitor groups it matched, by loading each group by
 * id and adding its name to a list kept in the request's Items. Deleting statistics does nothing.
 */
using System;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.ServiceLocation;

namespace TalneTor.Optimizely.Connector.Tracking;

public class AudienceTracker : IVisitorGroupStatisticRepository
{
    /// <summary>
    /// Key under which the per-request list of group names lives in HttpContext.Items.
    /// </summary>
    public const string AudienceTrackerKey = "TrackedAudiences";

    public void AddStatistic(
        Guid identity,
        HttpContext httpContext)
    {
        if (httpContext == null)
        {
            return;
        }

        var group = ServiceLocator.Current
            .GetInstance<IVisitorGroupRepository>()
            .Load(identity);

        if (group == null)
        {
            return;
        }

        // Store audiences for visitor group breakdown
        if (!httpContext.Items.TryGetValue(AudienceTrackerKey, out var audiencesObj) ||
            audiencesObj is not List<string> audiences)
        {
            // A missing entry, or one that is not a List<string>, is replaced by a new empty list.
            audiences = new List<string>();
            httpContext.Items[AudienceTrackerKey] = audiences;
        }

        // Names are only added once, so matching the same group twice in one request leaves a
        // single entry.
        if (!string.IsNullOrEmpty(group.Name) && !audiences.Contains(group.Name))
        {
            audiences.Add(group.Name);
        }
    }

    public void DeleteStatistics(
        IEnumerable<Guid> identities)
    {
    }
}
