using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TransducerLib.Models;

namespace TransducerLib
{
    /// <summary>
    /// Bundles the functions that are necessary to load and write torque transducer live data
    /// </summary>
    public interface IToolMemoryInterface
    {
        /// <summary>
        /// Read all requested DataFields
        /// </summary>
        /// <param name="definitions">List of tool memory field definitions</param>
        /// <param name="cancellationToken">Can be used to cancel the operation</param>
        /// <param name="percentDone">To report progress in percent</param>
        /// <returns>A dictionary of read memory fields</returns>
        Dictionary<int, ToolMemoryField> ReadMemory(List<DataFieldDefinition> definitions, CancellationToken cancellationToken, IProgress<int> percentDone, bool throwExceptionOnCrcError);

        /// <summary>
        /// Read all requested DataFields asynchronously
        /// </summary>
        /// <param name="definitions">List of tool memory field definitions</param>
        /// <param name="cancellationToken">Can be used to cancel the operation</param>
        /// <param name="percentDone">To report progress in percent</param>
        /// <returns>A dictionary of read memory fields</returns>
        Task<Dictionary<int, ToolMemoryField>> ReadMemoryAsync(List<DataFieldDefinition> definitions, CancellationToken cancellationToken, IProgress<int> percentDone, bool throwExceptionOnCrcError);

        /// <summary>
        /// Write all requested DataFields
        /// </summary>
        /// <param name="definitions">List of tool memory field definitions</param>
        /// <param name="writeValues">Values to write</param>
        /// <param name="cancellationToken">Can be used to cancel the operation</param>
        /// <param name="percentDone">To report progress in percent</param>
        /// <returns>Number of bytes written</returns>
        int WriteMemory(List<DataFieldDefinition> definitions, Dictionary<int, ToolMemoryField> writeValues, CancellationToken cancellationToken, IProgress<int> percentDone);

        /// <summary>
        /// Write all requested DataFields asynchronously
        /// </summary>
        /// <param name="definitions">List of tool memory field definitions</param>
        /// <param name="writeValues">Values to write</param>
        /// <param name="cancellationToken">Can be used to cancel the operation</param>
        /// <param name="percentDone">To report progress in percent</param>
        /// <returns>Number of bytes written</returns>
        Task<int> WriteMemoryAsync(List<DataFieldDefinition> definitions, Dictionary<int, ToolMemoryField> writeValues, CancellationToken cancellationToken, IProgress<int> percentDone);

        /// <summary>
        /// Closes the serialport or other communication interfaces 
        /// </summary>
        /// <remarks>Remember to call this function before exiting application</remarks>
        void CloseConnection();
    }
}
