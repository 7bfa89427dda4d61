namespace TalneTor.Optimizely.Connector.Models
{
    /// <summary>
    /// ViewModel for the Goals analytics page.
    /// Aggregates conversion trend and per-goal breakdown data
    /// for the selected date range.
    /// </summary>
    public class GoalsPageViewModel : AnalyticsPageViewModel
    {
        /// <summary>
        /// Gets or sets the daily conversion trend data, ordered by date ascending.
        /// Used for the conversion trend chart.
        /// </summary>
        public List<DailyConversionData> ConversionTrend { get; set; } = new();

        /// <summary>
        /// Gets or sets the per-goal conversion breakdown, ordered by conversion count descending.
        /// </summary>
        public List<GoalBreakdownRow> GoalBreakdown { get; set; } = new();
    }

    /// <summary>
    /// Represents conversion totals for a single calendar day within the selected date range.
    /// </summary>
    public class DailyConversionData
    {
        /// <summary>
        /// Gets or sets the calendar date in yyyy-MM-dd format.
        /// </summary>
        public string Date { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the total number of conversions recorded on this day.
        /// </summary>
        public int Conversions { get; set; }
    }

    /// <summary>
    /// Represents conversion statistics for a single goal.
    /// </summary>
    public class GoalBreakdownRow
    {
        /// <summary>
        /// Gets or sets the human-readable goal name.
        /// </summary>
        public string GoalName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the goal identifier as stored in the Piwik data.
        /// </summary>
        public string GoalId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the total number of conversions for this goal within the selected date range.
        /// </summary>
        public int Conversions { get; set; }
    }
}
