namespace Dalnonix.Lorlatix.Connector.Contracts
{
    public interface IOrderDataExporter
    {
        /// <summary>
        /// Exports the purchase orders placed in the last <paramref name="days"/> days.
        /// </summary>
        OrderDataExportResult ExportOrdersFromLastDays(int days);
    }
}
