namespace BriroVio.Middleware.Service
{
    using global::System;    
    using BriroVio.Middleware.System;
    using BriroVio.Middleware.BrivaTec;

    // RC <-> RC communcation
    // RCL: UNSIGNED BINARY INTEGRAL BYTE Version
    // RCL: UNSIGNED BINARY INTEGRAL SHORT EndPointId
    // RCL: UNSIGNED BINARY INTEGRAL SHORT PortId
    // ARP: STRING Path
    // reserved
    // RCL: UNSIGNED BINARY INTEGRAL SHORT EndPointId
    // RCL: UNSIGNED BINARY INTEGRAL SHORT PortId
    // RCL: BINARY INTEGRAL BOOLEAN isLocalCircuit
    /// <summary>
    /// RouterRequestSyn is the RC circuit creation packet serializer/deserializer
    /// It's sent from by a RC on behalf of a command processor/client/system session
    /// </summary>
    public class RouterRequestSyn
    {
        /// <summary>
        /// The version byte is written first so the receiver can tell this layout apart.
        /// </summary>
        public const byte CurrentVersion = 2;

        // Address of the source circuit
        public int EndPointId;
        public int PortId;

        // serializer
        public void Serialize(MessageBuilder messageBuilder)
        {
            messageBuilder.AppendByte(CurrentVersion, Endian.EndianLittle);
            // Ids are truncated to 16 bits. For example, an id of 70000 goes out as 4464.
            messageBuilder.AppendUShort((UInt16)EndPointId, Endian.EndianLittle);
            messageBuilder.AppendUShort((UInt16)PortId, Endian.EndianLittle);
            messageBuilder.AppendString(Path);
            // Sixteen zero bytes are written to fill the reserved area of the packet layout.
            byte [] reserved = new byte[16];
            messageBuilder.AppendBytes(reserved, 0, reserved.Length);
         }

        // string address 
        public string Path = "";
    }

    // respective 
    public class RouterResponseSyn
    {
        /// <summary>
        /// The address is created up front because Deserialize fills it in place.
        /// </summary>
        public RouterResponseSyn()
        {
            resolvedAddress = new Address();
        }

        /// <summary>
        /// deserializer
        /// </summary>
        /// <param name="messageValidator"></param>
        public void Deserialize(MessageValidator messageValidator)
        {
            // The fields are read in wire order: resolved address first, then the local-circuit
            // flag.
            resolvedAddress.Deserialize(messageValidator);
            isLocalCircuit = messageValidator.ValidateBoolean();
        }

        public readonly Address resolvedAddress;

        private bool isLocalCircuit;
    }
}
