using System;
using System.Collections.Generic;

namespace ToolServiceInterface
{
    /// <summary>
    /// One recorded reading of a tool, sent to the product-data Web API.
    /// </summary>
    public class AssignedDataRevision
    {
        public string AssigningSwVersion { get; set; }
        public string UserName { get; set; }
        public string Location { get; set; }
        public string SerialNo { get; set; }
        public string MatNo { get; set; }
        public DateTime CreateTime { get; set; }
        public ICollection<AssignedDataValue> AssignedDataValues { get; set; }
    }
}
