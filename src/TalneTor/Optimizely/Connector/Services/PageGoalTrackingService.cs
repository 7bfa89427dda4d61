/*
 * Links content items to analytics goals through a Dynamic Data Store of PageGoalMapping items.
 * Each public method gets the store from GetStore, then looks up the first item whose ContentId
 * matches. The work runs synchronously, and the methods return tasks that are already complete. A
 * failed lookup is logged and reported as no mapping, while failed saves and deletes are logged
 * and rethrown to the caller.
 */
using Microsoft.Extensions.Logging;
using EPiServer.Data.Dynamic;
using TalneTor.Optimizely.Connector.Models;

namespace TalneTor.Optimizely.Connector.Services;

public class PageGoalTrackingService : IPageGoalTrackingService
{
	private readonly DynamicDataStoreFactory _dataStoreFactory;
	private readonly ILogger<PageGoalTrackingService> _logger;

	public PageGoalTrackingService(
		DynamicDataStoreFactory dataStoreFactory,
		ILogger<PageGoalTrackingService> logger)
	{
		_dataStoreFactory = dataStoreFactory;
		_logger = logger;
	}

	/// <summary>
	/// Reuses the existing store for PageGoalMapping and falls back to creating it when GetStore
	/// returns null.
	/// </summary>
	private DynamicDataStore GetStore()
	{
		return _dataStoreFactory.GetStore(typeof(PageGoalMapping))
			?? _dataStoreFactory.CreateStore(typeof(PageGoalMapping));
	}

	public Task<PageGoalMapping?> GetMappingByContentIdAsync(int contentId)
	{
		try
		{
			var mapping = GetStore().Items<PageGoalMapping>()
				.FirstOrDefault(m => m.ContentId == contentId);
			return Task.FromResult(mapping);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error retrieving page goal mapping for content {ContentId}", contentId);
			// Errors become a null result, so callers cannot tell a failed read from a content
			// item with no mapping.
			return Task.FromResult<PageGoalMapping?>(null);
		}
	}

	public Task SaveMappingAsync(int contentId, string goalId, string goalName)
	{
		try
		{
			var store = GetStore();
			var existing = store.Items<PageGoalMapping>()
				.FirstOrDefault(m => m.ContentId == contentId);

			// Changing the matched item in place keeps its store identity, so Save replaces that
			// record rather than adding a second one for the same content.
			if (existing != null)
			{
				existing.GoalId = goalId;
				existing.GoalName = goalName;
				store.Save(existing);
				_logger.LogInformation("Updated page goal mapping: content {ContentId} -> goal {GoalId}",
					contentId, goalId);
			}
			else
			{
				var mapping = new PageGoalMapping
				{
					ContentId = contentId,
					GoalId = goalId,
					GoalName = goalName
				};
				store.Save(mapping);
				_logger.LogInformation("Created page goal mapping: content {ContentId} -> goal {GoalId}",
					contentId, goalId);
			}

			return Task.CompletedTask;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error saving page goal mapping for content {ContentId}", contentId);
			throw;
		}
	}

	public Task DeleteMappingAsync(int contentId)
	{
		try
		{
			var store = GetStore();
			var existing = store.Items<PageGoalMapping>()
				.FirstOrDefault(m => m.ContentId == contentId);

			// Asking to delete the mapping of a content item that has none does nothing and logs
			// nothing.
			if (existing != null)
			{
				store.Delete(existing.Id);
				_logger.LogInformation("Deleted page goal mapping for content {ContentId}", contentId);
			}

			return Task.CompletedTask;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error deleting page goal mapping for content {ContentId}", contentId);
			throw;
		}
	}
}
