namespace Dalnonix.Lorlatix.Connector.Contracts
{
    public interface IOrderDataMediaRepository
    {
        /// <summary>
        /// Stores the file as media in the Lorlatix > Orders folder, replacing one of the same name.
        /// </summary>
        void SaveFile(string fileName, byte[] content);
    }
}
