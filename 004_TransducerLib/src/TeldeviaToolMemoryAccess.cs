using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TransducerLib.Models;

#pragma warning disable S3358

namespace TransducerLib
{
   
    /// <summary>
    /// Tool memory access for the TELDEVIA protocol. 
    /// Enables access to the memory of the tool over a TELDEVIA connection
    /// to read it and write updated values.
    /// </summary>
    /// <seealso cref="IToolMemoryInterface" />
    public class TeldeviaToolMemoryAccess : IToolMemoryInterface
    {
        /// <summary>
        /// Instance of TELDEVIA client class.
        /// </summary>
        private readonly TeldeviaClient m_TeldeviaClient;

       

        /// <summary>
        /// Initializes a new instance of the <see cref="TeldeviaToolMemoryAccess" /> class.
        /// </summary>
        /// <param name="logWrapper">An implementation of the ILogger.</param>
        /// <param name="host">The host name or IP for the TELDEVIA Server.</param>
        /// <param name="port">The TCP based port for the TELDEVIA Server.</param>
        public TeldeviaToolMemoryAccess(ILogger logWrapper, string host, ushort port)
        {
            // One TeldeviaClient per instance, so reads and writes share one socket and one message id
            // sequence and must not run concurrently.
            m_TeldeviaClient = new TeldeviaClient(logWrapper, host, port);
            m_Logger = logWrapper;

        }
        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger m_Logger;


        /// <summary>
        /// Reads the memory of the tool as defined in the parameter <paramref name="definitions"/>.
        /// </summary>
        /// <param name="definitions">List of fields that will be read.</param>
        /// <param name="cancellationToken">Used to cancel the process task.</param>
        /// <param name="percentDone">Possibility to notify the caller about the progress</param>
        /// <param name="throwExceptionOnCrcError">Do not process this parameter in this DLL!</param>
        /// <returns>Returns the memory of the device using the <see cref="ToolMemoryField"/> structure.</returns>
        public Dictionary<int, ToolMemoryField> ReadMemory(List<DataFieldDefinition> definitions,
                                                            CancellationToken cancellationToken, 
                                                            IProgress<int> percentDone,
                                                            bool throwExceptionOnCrcError = false)
        {
            var readMemory = new Dictionary<int, ToolMemoryField>();
            int fieldCounter = 0;

            // open connection (only once per call)
            if (!m_TeldeviaClient.Connected)
                m_TeldeviaClient.Connect();

            // Processing is strictly sequential because each request waits for its own reply on
            // the shared socket.
            foreach (DataFieldDefinition? definition in definitions)
            {
                // The mix of GroupNr, ItemNr and Chip decides the access type: both numbers and a
                // chip mean EELIB, only ItemNr means counter or Timko, neither means SDO or EEPROM
                // depending on Chip.
                if (definition is { GroupNr: not null, ItemNr: not null } 
                    && definition.Chip != null)
                {

                    string itemType = "";
                    string? value = m_TeldeviaClient.ReadValue("tim",
                                                    definition.Chip,
                                                    definition.GroupNr.Value,
                                                    definition.ItemNr.Value,
                                                    ref itemType);

                    if (value == null)
                    {
                        m_Logger.LogWarning
                            ($"Value from Tool for ValueID {definition.ValueID} ({definition.ValueName}) is NULL!");
                    }
                    else if(value == "")
                    {
                        m_Logger.LogWarning
                            ($"Value from Tool for ValueID {definition.ValueID} ({definition.ValueName}) is empty!");
                    }
                    
                        // A null or empty value (warned about above) is stored as null and not
                        // converted, so it is neither read as zero nor aborts the read.
                        object? convertedValue = itemType switch
                        {
                            not "string" when string.IsNullOrEmpty(value) => null,
                            "float" => Convert.ToSingle(value, CultureInfo.InvariantCulture),
                            "long" => definition.DataType == TrdMemoryDataType.UnixDateTime ?
                                            new DateTime(1970, 1, 1).AddSeconds(
                                                Convert.ToUInt32(value, CultureInfo.InvariantCulture))
                                            : Convert.ToUInt32(value, CultureInfo.InvariantCulture),
                            "short" => Convert.ToUInt16(value, CultureInfo.InvariantCulture),
                            "char" => Convert.ToByte(value, CultureInfo.InvariantCulture),
                            "string" => value,
                            "" => GetValueByDefinitionType(value, definition.DataType),
                            _ => throw new NotImplementedException("Conversion for " + itemType + " not implemented!")
                        };
                    // Dictionary.Add throws on a duplicate ValueID, so definitions must carry
                    // unique ids.
                    readMemory.Add(definition.ValueID, new ToolMemoryField(convertedValue,definition.ValueName));
                       
                        
                }
                else if (definition is { GroupNr: null, ItemNr: not null } && definition.Chip == null)
                {
                    // it's a counter
                    uint? value = m_TeldeviaClient.ReadCounter(definition.ItemNr.Value);

                    if (!value.HasValue)
                        m_Logger.LogWarning
                            ($"Value from Tool for ValueID {definition.ValueID} ({definition.ValueName}) is NULL!");

                    readMemory.Add(definition.ValueID, new ToolMemoryField(value, definition.ValueName));
                }
                else if (definition is { GroupNr: null, ItemNr: not null } && definition.Chip != null)
                {
                    // it's a timko
                    uint? value = m_TeldeviaClient.ReadTimkoValue("tim",
                                                    definition.Chip,
                                                     definition.ItemNr.Value);

                    if (!value.HasValue)
                        m_Logger.LogWarning
                            ($"Value from Tool for ValueID {definition.ValueID} ({definition.ValueName}) is NULL!");

                    readMemory.Add(definition.ValueID, new ToolMemoryField(value, definition.ValueName));
                }
                else if (definition is { GroupNr: null, ItemNr: null } 
                    && definition.Chip == null)
                {
                    uint? value = m_TeldeviaClient.ReadSdoValue("stmd",
                                                    (uint)definition.MemoryAddress);

                    if(!value.HasValue)
                        m_Logger.LogWarning
                            ($"Value from stmd for koNo {definition.MemoryAddress} is NULL!");

                    // Keyed by ValueID like every other kind, so WriteMemory finds the value again.
                    readMemory.Add(definition.ValueID, new ToolMemoryField(value,definition.ValueName));
                }
                else if (definition is { GroupNr: null, ItemNr: null }
                    && definition.Chip != null)
                {
                    //read from eeprom
                    var memDataResult = m_TeldeviaClient.ReadEepromValue("tim",
                                                    definition.Chip,
                                                    (uint)definition.MemoryAddress,
                                                    Convert.ToUInt32(definition.DataLength));

                    if(memDataResult == null)
                        m_Logger.LogWarning
                            ($"Value from Tool in the memory address of {definition.MemoryAddress} to the memory address of {(definition.MemoryAddress+Convert.ToUInt32(definition.DataLength))} is NULL!");

                    readMemory.Add(definition.ValueID, new ToolMemoryField(memDataResult, definition.ValueName));
                }
                else
                {
                    m_Logger.LogWarning(
                        $"Definition incomplete for ValueID {definition.ValueID} ({definition.ValueName}): GroupNr = {definition.GroupNr}, ItemNr = {definition.ItemNr}, Chip = {definition.Chip}!");
                }

                fieldCounter++;
                // Percentage of definitions processed, e.g. 3 of 8 gives 37.5, reported as 38;
                // incomplete definitions count too.
                percentDone.Report(Convert.ToInt32((float)fieldCounter / (float)definitions.Count * 100));

                // Cancellation is checked after each field, so the current request always
                // completes and the partial result is returned, not an exception.
                if (cancellationToken.IsCancellationRequested) { break; }
            }


            return readMemory;
        }

        /// <summary>
        /// async method to read the memory of the tool.
        /// </summary>
        /// <param name="definitions">List of fields that will be read.</param>
        /// <param name="cancellationToken">Used to cancel the process task.</param>
        /// <param name="percentDone">Possibility to notify the caller about the progress</param>
        /// <param name="throwExceptionOnCrcError">Do not process this parameter in this DLL!</param>
        /// <returns>Returns the memory of the device using the <see cref="ToolMemoryField"/> structure.</returns>
        public async Task<Dictionary<int, ToolMemoryField>>
                      ReadMemoryAsync(List<DataFieldDefinition> definitions,
                                      CancellationToken cancellationToken,
                                      IProgress<int> percentDone,
                                      bool throwExceptionOnCrcError)
        {
            // The token only prevents the task from starting; once running, ReadMemory honours it
            // between fields.
            return await Task.Run(() =>
                        ReadMemory(definitions,
                                   cancellationToken,
                                   percentDone,
                                   throwExceptionOnCrcError),
                                   cancellationToken);
        }

        /// <summary>
        /// Writes the given data (<paramref name="writeValues"/>) to the tool memory.
        /// </summary>
        /// <param name="definitions">List of definitions containing the memory addresses and length in bytes.</param>
        /// <param name="writeValues">Values that will be written</param>
        /// <param name="cancellationToken">Used to cancel the process task.</param>
        /// <param name="percentDone">Possibility to notify the caller about the progress</param>
        /// <returns>Number of items written.</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public int WriteMemory(List<DataFieldDefinition> definitions,
                                Dictionary<int, ToolMemoryField> writeValues,
                            CancellationToken cancellationToken,
                            IProgress<int> percentDone)
        {
        


            int fieldCounter = 0;
            bool needCloseRequest = false;

            // Outer loop runs over values, inner over definitions, so each value costs a scan of
            // all definitions, and a ValueID that appears twice is written twice.
            foreach (KeyValuePair<int,ToolMemoryField> valueToWrite in writeValues)
            {
                // check value not null
                if (valueToWrite.Value.Value != null)
                {
                    foreach (DataFieldDefinition? definition in definitions)
                    {

                        if (definition.ValueID == valueToWrite.Key)
                        {
                            // it's a tim/eelib message
                            if (definition is { GroupNr: not null, ItemNr: not null } && definition.Chip != null)
                            {
                                object? writeValue = null;

                                if (valueToWrite.Value?.Value != null)
                                {
                                    //check if it's a string and possibly convert it to a hex string
                                    if (valueToWrite.Value.Value is string && definition.DataType == TrdMemoryDataType.String)
                                    {
                                        // convert the string value to it's hex representation
                                        var newString = valueToWrite.Value.Value as string;
                                        var newBits = Encoding.UTF8.GetBytes(newString);
                                        // Strings are sent as uppercase hex of their UTF-8 bytes,
                                        // e.g. "AB" becomes "4142".
                                        writeValue = BitConverter.ToString(newBits).Replace("-", "");

                                    }
                                    else if (valueToWrite.Value.Value is DateTime && definition.DataType == TrdMemoryDataType.UnixDateTime)
                                    {
                                        // Seconds since 1970-01-01 ignoring DateTimeKind; dates
                                        // before 1970 or after 2106 make ToUInt32 throw.
                                        writeValue = Convert.ToUInt32(Convert.ToDateTime(valueToWrite.Value.Value).Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                                    }
                                    else
                                        writeValue = valueToWrite.Value.Value;
                                }

                                // GetTeldeviaDataType throws NotSupportedException if the runtime type
                                // of writeValue does not match the declared data type, which stops
                                // the whole write.
                                m_TeldeviaClient.WriteValue("tim",
                                                       definition.Chip,
                                                       definition.GroupNr.Value,
                                                       definition.ItemNr.Value,
                                                       GetTeldeviaDataType(definition.DataType,
                                                                       writeValue),
                                                       writeValue,
                                                       definition.DataLength);
                                // Only EELIB writes leave the device open; one close at the end
                                // covers all of them.
                                needCloseRequest = true;
                                fieldCounter++;

                                // else if it's a counter
                            }
                            else if (definition is { GroupNr: null, ItemNr: not null } 
                                && definition.Chip == null)
                            {
                                m_TeldeviaClient.WriteCounter(definition.ItemNr.Value,
                                                          Convert.ToUInt32(valueToWrite.Value?.Value));
                                fieldCounter++;
                            }
                            else if (definition is { GroupNr: null, ItemNr: not null } 
                                && definition.Chip != null)
                            {
                                m_TeldeviaClient.WriteTimkoValue("tim", definition.Chip,
                                                          definition.ItemNr.Value,
                                                          Convert.ToUInt32(valueToWrite.Value?.Value));
                                fieldCounter++;
                            }
                            //  we write a stmd param
                            else if (definition is { GroupNr: null, ItemNr: null } 
                                && definition.Chip == null)
                            {
                                m_TeldeviaClient.WriteSdoValue("stmd",
                                                          (uint)definition.MemoryAddress,
                                                          Convert.ToUInt32(valueToWrite.Value?.Value));
                                fieldCounter++;
                            }
                            //  it's a pci eelib message
                            else if (definition is {GroupNr: null, ItemNr: null} 
                                && definition.Chip != null)
                            {
                                // convert the byte[] to string
                                string stringValue = "";
                                if (valueToWrite.Value?.Value is not null)
                                    stringValue = BitConverter.ToString((byte[])valueToWrite.Value.Value).Replace("-", "");


                                m_TeldeviaClient.WriteEepromValue(device: "tim",
                                                            chip: definition.Chip,
                                                            memoryAddress: (uint)definition.MemoryAddress,
                                                            value: stringValue );
                                fieldCounter++;
                            }
                            else
                            {
                                 m_Logger.LogWarning(
                                    $"Definition incomplete for ValueID {definition.ValueID} ({definition.ValueName}): GroupNr = {definition.GroupNr}, ItemNr = {definition.ItemNr}, Chip = {definition.Chip}!");
                               
                            }

                            // Progress is relative to the number of definitions, not values, so it
                            // need not reach 100 before the final report.
                            percentDone.Report(Convert.ToInt32((float)fieldCounter / (float)definitions.Count * 100));
                        }
                    }
                }
                else
                {
                    m_Logger.LogWarning($"Skipped writing Value {valueToWrite.Key} ({valueToWrite.Value.ValueName}) as it is NULL");
                }


                // Checked after each value, so a write already started finishes; a cancelled run
                // still sends the final close.
                if (cancellationToken.IsCancellationRequested)
                { break; }
            }

            //nur einmal tim schließen um “close significantly improve TELDEVIA communication stability“ einzuhalten 
            if (needCloseRequest)
            {
                // The EELIB close is sent once after all writes instead of after each write.
                m_TeldeviaClient.SendCloseRequest();
            }

            percentDone.Report(100);
            return fieldCounter;


        }

        /// <summary>
        /// async Writes the given data (<paramref name="writeValues"/>) to the tool memory.
        /// </summary>
        /// <param name="definitions">List of definitions containing the memory addresses and length in bytes.</param>
        /// <param name="writeValues">Values that will be written</param>
        /// <param name="cancellationToken">Used to cancel the process task.</param>
        /// <param name="percentDone">Possibility to notify the caller about the progress</param>
        /// <returns>Number of items written.</returns>
        public async Task<int> WriteMemoryAsync(List<DataFieldDefinition> definitions,
                                            Dictionary<int,ToolMemoryField> writeValues,
                                            CancellationToken cancellationToken,
                                            IProgress<int> percentDone)
        {
            return await Task.Run(() =>
                         WriteMemory(definitions,
                                     writeValues,
                                     cancellationToken,
                                     percentDone),
                                     cancellationToken);
           
        }

           
        /// <summary>
        /// Closes the teldevia connection to the tool.
        /// </summary>
        public void CloseConnection()
        {
            m_TeldeviaClient.Disconnect();
        }

        #region private helpers

       
        /// <summary>
        /// Converts the TRD Memory data type into the TELDEVIA expected data types.
        /// </summary>
        /// <param name="trdType">Input value of the TRD data type.</param>
        /// <param name="inputValue">Input data value to check for conversion.</param>
        /// <returns>TELDEVIA data type</returns>
        /// <exception cref="NotSupportedException"></exception>
        private string GetTeldeviaDataType(TrdMemoryDataType trdType, object? inputValue)
        {

            var returnString = "";

            if(inputValue != null)
            {
                // Only exact runtime types match; an int given for UInt16 or a double for Float
                // throws, there is no widening.
                if((trdType == TrdMemoryDataType.Int32
                    || trdType == TrdMemoryDataType.Int24
                    || trdType == TrdMemoryDataType.UInt32
                    || trdType == TrdMemoryDataType.UnixDateTime)
                    && (inputValue is uint || inputValue is int))
                    returnString = "long";
                else if((trdType == TrdMemoryDataType.Int16 || trdType == TrdMemoryDataType.UInt16)
                    && (inputValue is ushort || inputValue is short))
                    returnString = "short";
                else if(trdType == TrdMemoryDataType.String && inputValue is string)
                    returnString = "string"; //this must be a hex string
                else if(trdType == TrdMemoryDataType.Float && inputValue is float )
                    returnString = "float";
                else if(trdType == TrdMemoryDataType.UInt8 && inputValue is byte)
                    returnString = "char";
                else
                    throw new NotSupportedException($"GetTeldeviaDataType for type {trdType} and input value type {inputValue.GetType().Name} not supported! ({inputValue} should be {trdType})");
            }


            // Returns an empty type only for a null input value.
            return returnString;
        }

        /// <summary>
        /// Automatically detects the variable type by inspecting its formatting
        /// </summary>
        /// <param name="inputValue">The input data string.</param>
        /// <param name="typeDef">The type def.</param>
        /// <returns>Returns the converted input value.</returns>
        /// <exception cref="System.NotImplementedException">DataType detection for {typeDef} not implemented!</exception>
        private object? GetValueByDefinitionType(string inputValue, TrdMemoryDataType typeDef)
        {
            object? result = null;

            if (!string.IsNullOrEmpty(inputValue))
            {
                switch (typeDef)
                {
                    case TrdMemoryDataType.Float:
                        result = Convert.ToSingle(inputValue, CultureInfo.InvariantCulture);
                        break;
                    case TrdMemoryDataType.Int16:
                        // Int16, Int24 and UInt8 are parsed with the current culture, unlike
                        // Float, which uses the invariant culture.
                        result = Convert.ToInt16(inputValue);
                        break;
                    case TrdMemoryDataType.Int24:
                        result = Convert.ToInt32(inputValue);
                        break;
                    case TrdMemoryDataType.String:
                        result = inputValue;
                        break;
                    case TrdMemoryDataType.UInt8:
                        result = Convert.ToByte(inputValue);
                        break;
                    case TrdMemoryDataType.UInt16:
                    case TrdMemoryDataType.UInt16LE:
                        result = Convert.ToUInt16(inputValue);
                        break;
                    case TrdMemoryDataType.UInt32:
                    case TrdMemoryDataType.UInt32LE:
                        result = Convert.ToUInt32(inputValue);
                        break;
                    case TrdMemoryDataType.UnixDateTime:
                        // The text is parsed as a date and reduced to whole seconds since 1970,
                        // dropping any fraction before building the result.
                        var seconds = Convert.ToUInt32(Convert.ToDateTime(inputValue).Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
                        result = new DateTime(1970, 1, 1).AddSeconds(seconds);
                        break;
                    default:
                        throw new NotImplementedException($"DataType detection for {typeDef} not implemented!");
                }
            }
            return result;
        }

        #endregion
    }

}
