namespace ToolServiceInterface
{
    /// <summary>
    /// A material group of the product-data Web API. The field lists are comma-separated field
    /// numbers, parsed by SpecialSettings and TeldeviaService.
    /// </summary>
    public class MaterialGroup
    {
        public int Id { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// TeGen1, TeGen2, EldaTor, LiveWire or TELDEVIA.
        /// </summary>
        public string CommunicationProtocol { get; set; }
        /// <summary>
        /// The licence feature that must be available for the group to be listed.
        /// </summary>
        public string RequiredTeldeviaLicense { get; set; }
        public string OverviewTableFieldList { get; set; }
        public string IgnoreVerificationFieldList { get; set; }
        public string SetDefaultOnlyIfEmptyFieldList { get; set; }
        public string LdrcResetFieldList { get; set; }
        public string SpecialFunctionFieldList { get; set; }
        public string OverallCounterResetFieldList { get; set; }
    }
}
