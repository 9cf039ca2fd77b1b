/*
 * Carries a batch of decoded measurement samples to MeasurementDataReceived handlers. Each sample
 * pairs torque and angle readings with status flags.
 */
namespace TransducerLib;

public class MeasurementDataReceivedEventArgs : EventArgs
{
    public class Measurement
    {
        public int TorqueDigits { get; set; }
        public float TorquePercent { get; set; }
        public float TorqueVolt { get; set; }

        public int AngleDigits { get; set; }
        public float AngleDegrees { get; set; }

        public bool Failure { get; set; }
        public bool Warning { get; set; }
        public bool ShuntSignalEnabled { get; set; }

        internal Measurement()
        { }
    }

    /// <summary>
    /// The list is stored as given, not copied.
    /// </summary>
    internal MeasurementDataReceivedEventArgs(List<Measurement> data)
    {
        Measurements = data;
    }

    public List<Measurement> Measurements { get; set; }
}
