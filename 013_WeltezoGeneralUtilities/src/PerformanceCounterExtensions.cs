namespace Weltezo.General.Utilities
{
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// A collection of Performance Counter Extensions
    /// </summary>
    public static class PerformanceCounterExtensions
    {
        /// <summary>
        /// Creates the counters.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="counters">The counters.</param>
        public static void CreateCounters(this PerformanceCounterCategory category, params CounterCreationData[] counters)
        {
            // Runs only when the category is missing or lacks at least one of the counters.
            if(!category.CountersExist(counters))
            {
                var existingCounters = Enumerable.Empty<CounterCreationData>();

                // Create and Populate the counter collection.
                if(PerformanceCounterCategory.Exists(category.CategoryName))
                {
                    // Current counters are copied first because the category must be deleted and
                    // created again to add counters.
                    existingCounters = category.GetCounters().Select(counter => new CounterCreationData(counter.CounterName, counter.CounterHelp, counter.CounterType)).ToArray();

                    PerformanceCounterCategory.Delete(category.CategoryName);
                }

                var counterCollection = new CounterCreationDataCollection();
                // Union compares by counter name, so a counter that already exists and is also
                // passed in appears once.
                counterCollection.AddRange(existingCounters.Union(counters, new SelectorEqualityComparer<CounterCreationData, string>(c => c.CounterName)).ToArray());

                PerformanceCounterCategory.Create(category.CategoryName, string.Empty, PerformanceCounterCategoryType.SingleInstance, counterCollection);
            }
        }

        /// <summary>
        /// Determines whether [the specified counters] [is in the specified category].
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="counters">The counters.</param>
        /// <returns><c>true</c> if [the specified counters] [is in the specified category]; otherwise, <c>false</c>.</returns>
        public static bool CountersExist(this PerformanceCounterCategory category, params CounterCreationData[] counters)
        {
            // False when the category does not exist; otherwise true only if every counter name is
            // in the category, so an empty list gives true.
            return PerformanceCounterCategory.Exists(category.CategoryName) ? counters.Any(counter => !PerformanceCounterCategory.CounterExists(counter.CounterName, category.CategoryName)) == false : false;
        }
    }
}
