/*
 * Builds a singly linked chain of indexing handlers resolved from the StructureMap container and
 * runs it against one shared context. AddHandler appends each handler at the tail. ExecuteChain
 * runs the head handler, which passes the context along, while a progress watcher reports status;
 * it then formats the full report.
 */
using System;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Handlers;
using Dalnonix.Lorlatix.Connector.Jobs;
using StructureMap;

namespace Dalnonix.Lorlatix.Connector.Core
{
    public class IndexingChain : IFullIndexingChain, IBaseIndexingChain, IIncrementalIndexingChain
    {
        private readonly IContainer _container;

        private IIndexingHandler IndexingHandler { get; set; }
        public IIndexingContext Context { get;}

        public IndexingChain(IContainer container)
        {
            _container = container;
            Context = _container.GetInstance<IIndexingContext>();
        }

        public IndexingChain AddHandler<TType>() where TType : IIndexingHandler
        {
            if (IndexingHandler == null)
            {
                IndexingHandler = _container.GetInstance<TType>();
                return this;
            }

            var lastHandler = IndexingHandler;

            // The walk stops at the first NextHandler that is a NullIndexingHandler, so the tail
            // of the chain must end in one.
            while (!(lastHandler.NextHandler is NullIndexingHandler))
            {
                lastHandler = lastHandler.NextHandler;
            }

            lastHandler.NextHandler = _container.GetInstance<TType>();

            return this;
        }

        public string ExecuteChain(Action<string> onStatusChanged, Func<bool> hasStopped)
        {
            Context.ProgressWatcher = new IndexingProgressWatcher(onStatusChanged);
            Context.ProgressWatcher.StartProgressMonitoring();

            Context.ShouldStop = hasStopped;
            // AddHandler must have been called at least once before this, otherwise
            // IndexingHandler is null here.
            IndexingHandler.Handle(Context);

            Context.ProgressWatcher.StopProgressMonitoring();

            return StatusFormatter.FormatReport(Context.FullReport);
        }
    }
}
