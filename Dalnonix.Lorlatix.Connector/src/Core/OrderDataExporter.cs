/*
 * Loads each purchase order id found for a cutoff some days before now, passes the loaded orders
 * to the writer in one call, and saves each returned file as UTF-8 bytes through the media
 * repository. Load failures are caught per order; failures while writing or saving are not caught
 * and end the export.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EPiServer.Commerce.Order;
using Dalnonix.Lorlatix.Connector.Contracts;

namespace Dalnonix.Lorlatix.Connector.Core
{
    /// <summary>
    /// Exports the recent purchase orders into the order data files and stores them as media. An
    /// order that fails is counted and reported, and the rest go on.
    /// </summary>
    public class OrderDataExporter : IOrderDataExporter
    {
        private readonly IOrderRepository _orderRepository;
        private readonly IOrderDataWriter _orderDataWriter;
        private readonly IOrderDataMediaRepository _mediaRepository;

        public OrderDataExporter(IOrderRepository orderRepository, IOrderDataWriter orderDataWriter, IOrderDataMediaRepository mediaRepository)
        {
            _orderRepository = orderRepository;
            _orderDataWriter = orderDataWriter;
            _mediaRepository = mediaRepository;
        }

        public OrderDataExportResult ExportOrdersFromLastDays(int days)
        {
            var result = new OrderDataExportResult();
            var orders = new List<PurchaseOrder>();
            // The cutoff passed is UTC now minus days; with days = 7 it is exactly seven days
            // before now.
            foreach (var orderId in _orderRepository.FindPurchaseOrderIds(DateTime.UtcNow.AddDays(-days)))
            {
                try
                {
                    orders.Add(_orderRepository.Load(orderId));
                }
                catch (Exception e)
                {
                    result.FailedOrdersNumber++;
                    result.Errors.Add($"Order {orderId}: {e.Message}");
                }
            }

            foreach (var file in _orderDataWriter.Write(orders))
            {
                _mediaRepository.SaveFile(file.Key, Encoding.UTF8.GetBytes(file.Value));
            }

            // Ten ids with two failed loads give ExportedOrdersNumber 8, FailedOrdersNumber 2 and
            // two error texts.
            result.ExportedOrdersNumber = orders.Count;
            return result;
        }
    }
}
