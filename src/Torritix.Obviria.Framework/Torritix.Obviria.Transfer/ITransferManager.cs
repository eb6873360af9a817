namespace Torritix.Obviria.Transfer
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Defines the interface of a transfer manager
    /// </summary>
    public interface ITransferManager : IDisposable
    {
        /// <summary>
        /// Gets all operations in the manager
        /// </summary>
        /// <returns>a list of operations</returns>
        Task<IReadOnlyList<ITransferOperation>> GetOperationListAsync();
    }
}
