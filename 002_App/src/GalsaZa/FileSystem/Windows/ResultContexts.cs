using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalsaZa.FileSystem;
using WindowsApi;

namespace GalsaZa.FileSystem.Windows
{
    /// <summary>A result context that can report a status to the operating system.</summary>
    public interface IResultContext : IResultContextBase
    {
        /// <summary>Reports a status for the operation to the operating system.</summary>
        void ReportStatus(CloudFileStatus status);
    }

    /// <summary>Confirms or refuses an operation the operating system asked about.</summary>
    public interface IConfirmationResultContext : IResultContextBase
    {
        /// <summary>Confirms the operation.</summary>
        void ReturnConfirmationResult();

        /// <summary>Refuses the operation.</summary>
        void ReturnErrorResult(CloudFileStatus errorCode = default);
    }

    /// <summary>Receives the children of a folder being listed.</summary>
    public interface IFolderListingResultContext : IResultContextBase
    {
        /// <summary>Returns a block of children.</summary>
        Task<OperationResult> ReturnChildrenAsync(IMetadata[] children, long childrenTotalCount, bool disableOnDemandPopulation = true, CancellationToken cancellationToken = default);
    }

    /// <summary>Whether the answer to the operating system went through.</summary>
    internal interface ResultContextHelper
    {
        /// <summary>Whether the last call to the operating system succeeded.</summary>
        bool HasSucceeded();

        /// <summary>The error of the last call to the operating system.</summary>
        ErrorInfo GetError();
    }

    /// <summary>What a folder listing collected.</summary>
    internal interface ContentReader : IFolderListingResultContext
    {
        /// <summary>Children returned so far.</summary>
        List<IMetadata> GetChildren();

        /// <summary>Whether the folder had no local items when the children were returned.</summary>
        bool GetIsEmptyFolder();
    }
}
