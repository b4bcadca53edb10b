/*
 * Builds a single CategoryDeletionCommand from the indexing context and hands that same instance
 * to every registered deletion pipe in ascending Order. The constructor rejects an empty pipe set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Pipes.Category.Commands;
using Dalnonix.Lorlatix.Connector.Pipes.Page.Commands;

namespace Dalnonix.Lorlatix.Connector.Handlers.Category
{
    public class CategoriesDeletionHandler : IndexingHandlerBase
    {
        private readonly IEnumerable<IPipe<CategoryDeletionCommand>> _pipeline;
        public override string Name => "Categories Deletion";
        public CategoriesDeletionHandler(IEnumerable<IPipe<CategoryDeletionCommand>> pipeline)
        {
            if (!pipeline.Any())
            {
                throw new ArgumentException("No pipes have been registered for categories indexing", nameof(pipeline));
            }

            _pipeline = pipeline;
        }

        public override void Execute(IIndexingContext context)
        {
            var command = new CategoryDeletionCommand(context);

            // OrderBy is a stable sort, so pipes with equal Order run in the order they were
            // registered.
            foreach (var action in _pipeline.OrderBy(x => x.Order))
            {
                action.Execute(command);
            }
        }
    }
}
