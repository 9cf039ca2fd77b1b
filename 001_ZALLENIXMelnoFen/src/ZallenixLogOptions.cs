namespace ZALLENIX.MelnoFen
{
    /// <summary>
    /// The provider treats 0 and empty values as unset and fills in defaults.
    /// </summary>
    public class ZallenixLogOptions
    {
        public virtual int MaxFiles { get; set; }
        public virtual int MaxSizeInMB { get; set; }
        public virtual string SysLogServer { get; set; }

        public virtual string LogPath { get; set; }
        public virtual LogLevelEnum LogLevel { get; set; }

        public virtual string FileNamePrefix { get; set; }

        public virtual bool LogHexDumps { get; set; }
    }
}
