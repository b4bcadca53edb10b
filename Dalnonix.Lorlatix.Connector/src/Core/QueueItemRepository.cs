using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalnonix.Lorlatix.Connector.Core
{
    /// <summary>
    /// Reads and clears the indexing queue through the scoped LorlatixDbContext, so rows it returns
    /// can be removed through the same context.
    /// </summary>
    public class QueueItemRepository
    {
        private readonly LorlatixDbContext _dbContext;

        public QueueItemRepository(LorlatixDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Rows of the given event type and action queued at or before startTime, oldest first.
        /// </summary>
        public List<IndexingQueueItem> GetQueueItems(string eventType, string action, DateTime startTime)
        {
            return _dbContext.QueueItems
                .Where(x => x.EventType == eventType && x.Action == action && x.Timestamp <= startTime)
                .OrderBy(x => x.Timestamp)
                .ToList();
        }

        /// <summary>
        /// Removes every row queued at or before startTime.
        /// </summary>
        public void ClearItems(in DateTime startTime)
        {
            var endTime = startTime;
            _dbContext.QueueItems.RemoveRange(_dbContext.QueueItems.Where(x => x.Timestamp <= endTime));
            _dbContext.SaveChanges();
        }
    }
}
