/*
 * Data contracts for ink events and pen points. An empty XML namespace and the Name and Order
 * values on each member fix how they are serialized.
 */
using System.Runtime.Serialization;

namespace ObsaLia
{
    [DataContract(Name = "TelraRixEvent", Namespace = "")]
    public class TelraRixEvent
    {
        [DataMember(Name="EventType",Order=1)]
        public EventType type;
        [DataMember(Name = "Image", Order = 2)]
        public string base64Image;
        /// <summary>
        /// The length is sent beside the Base64 string; nothing here keeps the two in step.
        /// </summary>
        [DataMember(Name = "ImageLength", Order = 3)]
        public int base64ImageLength;
    }

    [DataContract(Name = "Ink", Namespace = "")]
    public class Ink
    {
        [DataMember(Name = "x", Order = 1)]
        public int x;
        [DataMember(Name = "y", Order = 2)]
        public int y;
        [DataMember(Name = "pressure", Order = 3)]
        public int pressure;
        [DataMember(Name = "bStrokeEnd", Order = 4)]
        public bool bStrokeEnd;
        /// <summary>
        /// Time is a plain string, with no format fixed by this type.
        /// </summary>
        [DataMember(Name = "Time", Order = 5)]
        public string Time;
    }

    /// <summary>
    /// Same x, y and bStrokeEnd as Ink, with pressure and Time dropped, so bStrokeEnd moves to
    /// Order 3.
    /// </summary>
    [DataContract(Name = "NoPressureInk", Namespace = "")]
    public class NoPressureInk
    {
        [DataMember(Name = "x", Order = 1)]
        public int x;
        [DataMember(Name = "y", Order = 2)]
        public int y;
        [DataMember(Name = "bStrokeEnd", Order = 3)]
        public bool bStrokeEnd;
    }

}
