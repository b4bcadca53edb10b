/*
 * Exports orders from the last 30 days through IOrderDataExporter and turns the result into the
 * job's status text. The summary gives the exported and failed counts, separated by <br>. When the
 * result has errors, they are joined, appended and logged. Any exception is caught, logged and
 * returned as a failure message, so Execute itself never throws to the scheduler.
 */
using EPiServer.Logging;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using System;
using System.Linq;
using Dalnonix.Lorlatix.Connector.Contracts;
using Dalnonix.Lorlatix.Connector.Core;

namespace Dalnonix.Lorlatix.Connector.Jobs
{
    [ScheduledPlugIn(GUID = "462A8988-F923-49DC-A5B1-A3D6920A6967", DisplayName = "[Lorlatix] Order Data Export Job",
                     Description = "Exports the order data from the last 30 days to the 'orders.txt' and 'order_items.txt' files required by Lorlatix. The files can be found in the CMS interface > Edit > Media (right-pane menu) > Lorlatix > Orders folder.",
                     SortIndex = -98)]
    public class OrderDataExportJob : ScheduledJobBase
    {
        private readonly IOrderDataExporter _orderDataExporter;
        private readonly ILogger _logger = LogManager.GetLogger();

        public OrderDataExportJob(IOrderDataExporter orderDataExporter)
        {
            _orderDataExporter = orderDataExporter;
        }

        public override string Execute()
        {
            try
            {
                // The 30-day window is fixed here and matches the job description; the exporter
                // decides which orders fall inside it.
                OrderDataExportResult result = _orderDataExporter.ExportOrdersFromLastDays(30);

                var response = $"Job complete. Number of exported orders: {result.ExportedOrdersNumber}.<br>" +
                               $"Number of failed orders: {result.FailedOrdersNumber}.<br>";

                // The error list is logged only when non-empty, so a clean export writes no error
                // entry.
                if (result.Errors.Any())
                {
                    var errorsResponse = "Errors: " + string.Join("<br>", result.Errors);
                    response += errorsResponse;

                    _logger.Error(errorsResponse);
                }

                return response;
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                return "Job failed. An error occurred: " + e.Message;
            }
        }
    }
}
