/*
 * Holds the constants shared by both ends of the protocol: the messages Packet puts into its
 * exceptions, and the packet type codes written after MAGIC in each header.
 */
namespace RenvaLin
{
    class Protocol
    {
        /// <summary>
        /// readHeader prepends this message to error responses that start with "Unknown packet
        /// type:", and readHeaderWithStandardResponse prepends it to responses of the wrong type.
        /// </summary>
        public const string INCOMPATIBLE_AGENT_MESSAGE = "Communication with the IDE plugin failed:\nthe profiler agent and the server version mismatch";
        public const string INCORRECT_DATA_FROM_AGENT_MESSAGE = "Communication with the profiled application failed.\nThe agent has returned incorrect data.";
        public const string INCORRECT_DATA_MESSAGE = "Communication failed.\nThe response contains incorrect data.";
        /// <summary>
        /// An error response carries one message string, which readHeader converts into an
        /// exception.
        /// </summary>
        public const int PACKET_ERROR_RESP = 0;
        /// <summary>
        /// This is the only type readHeaderWithStandardResponse accepts.
        /// </summary>
        public const int PACKET_OK_RESP = 1;
        public const int PACKET_GET_STATUS_REQ = 100000;
        public const int PACKET_START_CPU_PROFILING_REQ = 100301;
        public const int PACKET_STOP_CPU_PROFILING_REQ = 100400;
        public const int PACKET_FORCE_GC_REQ = 100500;
        public const int PACKET_PROGRESS = 100600;
        public const int PACKET_GET_AGENT_INFO_REQ = 102400;
        public const int PACKET_CLEAR_CPU_DATA = 103700;
        public const int PACKET_CAPTURE_SNAPSHOT_REQ = 104006;
        public const int PACKET_START_ALLOCATION_RECORDING_REQ = 100106;
        public const int PACKET_STOP_ALLOCATION_RECORDING_REQ = 100200;
        public const int PACKET_CLEAR_ALLOCATION_DATA = 103900;
        public const int PACKET_GET_TRIGGERS = 105400;
        public const int PACKET_SET_TRIGGERS = 105500;
        public const int PACKET_GET_PROBES = 104900;
        public const int PACKET_SET_PROBES = 105000;
        public const int PACKET_GET_PERFORMANCE_COUNTER_VALUE_REQ = 200200;

        public const int PACKET_IDE_PROBE_REQ = 30000;
        public const int PACKET_IDE_PROBE_RESP = 30001;
        public const int PACKET_IDE_NAVIGATE_EXT_REQ = 31002;
        public const int PACKET_IDE_NAVIGATE_RESP = 31001;
    }
}
