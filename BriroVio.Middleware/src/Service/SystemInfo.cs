/*
 * Holds a description of the host machine, its operating system and the middleware build, and
 * converts it to and from two wire layouts. The positional binary layout (Serialize/Deserialize)
 * writes a machine block headed by its own version byte, then a system block headed by a second
 * version byte. The reader accepts older machine block versions and fills defaults for the fields
 * they lack. The field-id layout (SerializeGeneric/DeserializeGeneric) sends the same two blocks
 * through two private field maps whose ids both start at 1, so each block is read with its own
 * map, in the same machine-then-system order it is written. Populate fills the object from the
 * local .NET runtime, with placeholders where the runtime has no value.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.GenericMessage;
using DateTime = BriroVio.Middleware.FieldTypes.DateTime;

namespace BriroVio.Middleware.Service
{
    /// <summary>
    /// Version of the system (OS) and the middleware
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Values for MemoryModel. The binary layout sends MemoryModel as an unsigned 32-bit
        /// integer and the generic layout sends it as a signed 32-bit integer, so both constants
        /// fit either encoding.
        /// </summary>
        public const int MemoryModelShared = 0;
        public const int MemoryModelPrivate = 1;

        /// <summary>
        /// System name
        /// </summary>
        public string SystemName;

        /// <summary>
        /// Number of seconds since the system boot (i.e. the system uptime)
        /// </summary>
        public long UpTimeSeconds;

        /// <summary>
        /// System version
        /// </summary>
        public string SystemVersion;

        /// <summary>
        /// Computer name
        /// </summary>
        public string ComputerName;

        /// <summary>
        /// Middleware uses a different memory model on some platforms: shared or private
        /// </summary>
        public long MemoryModel;

        /// <summary>
        /// UTC system startup time
        /// </summary>
        public DateTime UtcStartupDateTime;

        /// <summary>
        /// The middleware version
        /// </summary>
        public string MiddlewareVersion;

        /// <summary>
        /// The middleware version as an encoded integer, one byte per version number (see MakeVersionValue).
        /// </summary>
        public long MiddlewareVersionValue;

        /// <summary>
        /// The middleware build date
        /// </summary>
        public string MiddlewareDate;

        /// <summary>
        /// The boost version number
        /// </summary>
        public string BoostVersion;

        /// <summary>
        /// The number of system processors(threads)
        /// </summary>
        public int NumberOfProcessorThreads;

        /// <summary>
        /// The number of system processor cores
        /// </summary>
        public int NumberOfProcessorCores;

        /// <summary>
        /// The number of system processor packages (physical processors)
        /// </summary>
        public int NumberOfProcessorPackages;

        /// <summary>
        /// The system description (necessary for Windows version when running on Linux
        /// </summary>
        public string OsName;

        /// <summary>
        /// Scheduler information
        /// </summary>
        public string SchedulerInfo;

        /// <summary>
        /// Processors information
        /// </summary>
        public IList<string> ProcessorInfoList;

        /// <summary>
        /// L1 cache line size, bytes
        /// </summary>
        public long L1CacheLineSize;

        /// <summary>
        /// Physical memory, bytes
        /// </summary>
        public long PhysicalMemory;

        /// <summary>
        /// Free memory, bytes
        /// </summary>
        public long FreeMemory;

        /// <summary>
        /// A processor affinity mask this middleware threads will fixed on in case of some DPCs/ISR tasks exist in the system. This information can be used 
        /// by end-user application in order to reschedule threads they create (if any).
        /// </summary>
        public int WindowsDpcProcessorAffinityMask;

        /// <summary>
        /// Platform type
        /// </summary>
        public PlatformType PlatformType;

        public SystemInfo()
        {
            // The list must exist before use: binary Deserialize hands this same list object to
            // ProcessorInfoListSerializer instead of assigning a new one, and Populate calls Count
            // and Add on it.
            ProcessorInfoList = new List<string>();
            // Creates the instance that binary Deserialize later fills in place through
            // DeserializeLengthAndBody. That call does not assign the field, so the object must
            // already be here.
            UtcStartupDateTime = DateTime.CreateUtcDateTime();

            // Start at the current block versions. Deserialize overwrites both with the bytes it
            // reads. Serialize uses the static constants, not these fields.
            version1 = CurrentVersion1;
            version2 = CurrentVersion2;
        }

        /// <summary>
        /// Makes and returns a version value from four bytes.
        /// </summary>
        /// <param name="a">First byte of version.</param>
        /// <param name="b">Second byte of version.</param>
        /// <param name="c">Third byte of version.</param>
        /// <param name="d">Fourth byte of version.</param>
        /// <returns>Middleware version value</returns>
        public static long MakeVersionValue(long a, long b, long c, long d)
        {
            return (a << 24) | (b << 16) | (c << 8) | d;
        }

        # region Generic Field/Value Methods

        /// <summary>
        /// Helper message to deserialize
        /// </summary>
        private class SystemFieldsMessage : MessageBase
        {
            /// <summary>
            /// Maps each wire field id to its Field descriptor. MessageStorage.Deserialize uses it
            /// to decode the system block. Its ids 1..5 reuse the numbers of MachineFieldsMessage,
            /// so the two maps must never be merged into one.
            /// </summary>
            public static IDictionary<byte, IGenericField> fieldsMap;

            /// <summary>
            /// Each Field pairs a wire id with a wire type. SerializeGeneric builds its References
            /// from these same static instances and DeserializeGeneric reads with them, so writer
            /// and reader cannot disagree on ids or types.
            /// </summary>
            internal static readonly Field<string> systemName;
            internal static readonly Field<string> systemVersion;
            internal static readonly Field<int> memoryModel;
            internal static readonly Field<DateTime> utcStartupDateTime;
            internal static readonly Field<uint> upTimeSeconds;

            /// <summary>
            /// A static constructor runs before the first access to any static member of the class.
            /// The map and fields are therefore complete before DeserializeGeneric or
            /// SerializeGeneric touches them.
            /// </summary>
            static SystemFieldsMessage()
            {
                fieldsMap = new Dictionary<byte, IGenericField>();

                // Every field is marked mandatory. The id given here (1 to 5) is the number that
                // identifies the value on the wire within this block.
                systemName = new Field<string>(1, FieldType.String, FieldTraits.MandatoryTraits);
                systemVersion = new Field<string>(2, FieldType.String, FieldTraits.MandatoryTraits);
                memoryModel = new Field<int>(3, FieldType.Int32, FieldTraits.MandatoryTraits);
                utcStartupDateTime = new Field<BriroVio.Middleware.FieldTypes.DateTime>(4, FieldType.DateTime, FieldTraits.MandatoryTraits);
                upTimeSeconds = new Field<uint>(5, FieldType.UInt32, FieldTraits.MandatoryTraits);

                AddField(fieldsMap, systemName);
                AddField(fieldsMap, systemVersion);
                AddField(fieldsMap, memoryModel);
                AddField(fieldsMap, utcStartupDateTime);
                AddField(fieldsMap, upTimeSeconds);
            }
        }

        /// <summary>
        /// Helper message to deserialize
        /// </summary>
        private class MachineFieldsMessage : MessageBase
        {
            /// <summary>
            /// Field ids 1..16 identify these fields on the wire within this map. Their numbering
            /// is separate from SystemFieldsMessage's.
            /// </summary>
            public static IDictionary<byte, IGenericField> fieldsMap;

            /// <summary>
            /// The counts, masks and sizes use unsigned wire types (uint, ulong).
            /// DeserializeGenericHelper casts them back to the signed int or long members, and
            /// SerializeGenericHelper casts the other way.
            /// </summary>
            internal static readonly Field<uint> numberOfProcessorThreads;
            internal static readonly Field<uint> numberOfProcessorCores;
            internal static readonly Field<uint> numberOfProcessorPackages;
            internal static readonly Field<IList<string>> processorInfoList;
            internal static readonly Field<uint> l1CacheLineSize;
            internal static readonly Field<ulong> physicalMemory;
            internal static readonly Field<ulong> freeMemory;
            internal static readonly Field<string> osName;
            internal static readonly Field<string> schedulerInfo;
            internal static readonly Field<string> computerName;
            internal static readonly Field<uint> windowsDpcProcessorAffinityMask;
            internal static readonly Field<int> platformType;
            internal static readonly Field<uint> middlewareVersionValue;
            internal static readonly Field<string> middlewareVersion;
            internal static readonly Field<string> middlewareDate;
            internal static readonly Field<string> boostVersion;

            static MachineFieldsMessage()
            {
                fieldsMap = new Dictionary<byte, IGenericField>();

                numberOfProcessorThreads = new Field<uint>(1, FieldType.UInt32, FieldTraits.MandatoryTraits);
                numberOfProcessorCores = new Field<uint>(2, FieldType.UInt32, FieldTraits.MandatoryTraits);
                numberOfProcessorPackages = new Field<uint>(3, FieldType.UInt32, FieldTraits.MandatoryTraits);
                // The processor list is sent as a sequence whose elements are strings.
                // SequenceContentTypeHelper supplies the element type, since a single FieldType
                // cannot describe a list.
                processorInfoList = new Field<IList<string>>(4, new SequenceContentTypeHelper<string>(FieldType.String), FieldTraits.MandatoryTraits);
                l1CacheLineSize = new Field<uint>(5, FieldType.UInt32, FieldTraits.MandatoryTraits);
                physicalMemory = new Field<ulong>(6, FieldType.UInt64, FieldTraits.MandatoryTraits);
                freeMemory = new Field<ulong>(7, FieldType.UInt64, FieldTraits.MandatoryTraits);
                osName = new Field<string>(8, FieldType.String, FieldTraits.MandatoryTraits);
                schedulerInfo = new Field<string>(9, FieldType.String, FieldTraits.MandatoryTraits);
                computerName = new Field<string>(10, FieldType.String, FieldTraits.MandatoryTraits);
                windowsDpcProcessorAffinityMask = new Field<uint>(11, FieldType.UInt32, FieldTraits.MandatoryTraits);
                platformType = new Field<int>(12, FieldType.Int32, FieldTraits.MandatoryTraits);
                middlewareVersionValue = new Field<uint>(13, FieldType.UInt32, FieldTraits.MandatoryTraits);
                middlewareVersion = new Field<string>(14, FieldType.String, FieldTraits.MandatoryTraits);
                middlewareDate = new Field<string>(15, FieldType.String, FieldTraits.MandatoryTraits);
                boostVersion = new Field<string>(16, FieldType.String, FieldTraits.MandatoryTraits);

                // Registers all 16 machine fields in this block's own map. A field left out here
                // would not be recognised when DeserializeGenericHelper decodes the block.
                AddField(fieldsMap, numberOfProcessorThreads);
                AddField(fieldsMap, numberOfProcessorCores);
                AddField(fieldsMap, numberOfProcessorPackages);
                AddField(fieldsMap, processorInfoList);
                AddField(fieldsMap, l1CacheLineSize);
                AddField(fieldsMap, physicalMemory);
                AddField(fieldsMap, freeMemory);
                AddField(fieldsMap, osName);
                AddField(fieldsMap, schedulerInfo);
                AddField(fieldsMap, computerName);
                AddField(fieldsMap, windowsDpcProcessorAffinityMask);
                AddField(fieldsMap, platformType);
                AddField(fieldsMap, middlewareVersionValue);
                AddField(fieldsMap, middlewareVersion);
                AddField(fieldsMap, middlewareDate);
                AddField(fieldsMap, boostVersion);
            }
        }

        /// <summary>
        /// Deserialize a generic message (protocol)
        /// </summary>
        public void DeserializeGeneric(MessageValidator messageValidator)
        {
            // In the field-based format the MachineFieldsMessage fields are read before the
            // SystemFieldsMessage fields, matching the order in SerializeGeneric.
            DeserializeGenericHelper(messageValidator);

            // A fresh MessageStorage is used for the system block. Its ids overlap the machine
            // block's, so a storage shared with DeserializeGenericHelper would mix the two sets of
            // values.
            MessageStorage messageStorage = new MessageStorage();
            messageStorage.Deserialize(messageValidator, SystemFieldsMessage.fieldsMap);

            SystemName = messageStorage.Get(SystemFieldsMessage.systemName);
            SystemVersion = messageStorage.Get(SystemFieldsMessage.systemVersion);
            // The int from the wire widens to the long member with no loss. UpTimeSeconds below
            // widens from uint in the same way.
            MemoryModel = messageStorage.Get(SystemFieldsMessage.memoryModel);
            UtcStartupDateTime = messageStorage.Get(SystemFieldsMessage.utcStartupDateTime);
            UpTimeSeconds = messageStorage.Get(SystemFieldsMessage.upTimeSeconds);
        }

        /// <summary>
        /// Reads the machine block, which comes first in the generic layout. It decodes all 16
        /// fields with MachineFieldsMessage's map and then copies each one out.
        /// </summary>
        private void DeserializeGenericHelper(MessageValidator messageValidator)
        {
            MessageStorage messageStorage = new MessageStorage();
            messageStorage.Deserialize(messageValidator, MachineFieldsMessage.fieldsMap);

            // The wire value is a uint, and casting it to the int member keeps the same 32 bits. A
            // count above int.MaxValue would therefore read as negative.
            NumberOfProcessorThreads = (int)messageStorage.Get(MachineFieldsMessage.numberOfProcessorThreads);
            NumberOfProcessorCores = (int)messageStorage.Get(MachineFieldsMessage.numberOfProcessorCores);
            NumberOfProcessorPackages = (int)messageStorage.Get(MachineFieldsMessage.numberOfProcessorPackages);
            ProcessorInfoList = messageStorage.Get(MachineFieldsMessage.processorInfoList);
            // L1CacheLineSize reaches this class only through the generic layout. Neither binary
            // helper writes or reads it.
            L1CacheLineSize = messageStorage.Get(MachineFieldsMessage.l1CacheLineSize);
            PhysicalMemory = (long)messageStorage.Get(MachineFieldsMessage.physicalMemory);
            FreeMemory = (long)messageStorage.Get(MachineFieldsMessage.freeMemory);
            OsName = messageStorage.Get(MachineFieldsMessage.osName);
            SchedulerInfo = messageStorage.Get(MachineFieldsMessage.schedulerInfo);
            ComputerName = messageStorage.Get(MachineFieldsMessage.computerName);
            WindowsDpcProcessorAffinityMask = (int)messageStorage.Get(MachineFieldsMessage.windowsDpcProcessorAffinityMask);
            // The int is cast straight to PlatformType. A number with no named enum member is
            // stored as-is, without an error.
            PlatformType = (PlatformType)messageStorage.Get(MachineFieldsMessage.platformType);
            MiddlewareVersionValue = messageStorage.Get(MachineFieldsMessage.middlewareVersionValue);
            MiddlewareVersion = messageStorage.Get(MachineFieldsMessage.middlewareVersion);
            MiddlewareDate = messageStorage.Get(MachineFieldsMessage.middlewareDate);
            BoostVersion = messageStorage.Get(MachineFieldsMessage.boostVersion);
        }

        # endregion

        #region Deserialization

        /// <summary>
        /// Current version of the serialized SerItemList. Values of lower versions can be deserialized as well, however,
        /// if a client tries to make a request with a higher version the server is not guaranteed to deserialize it
        /// </summary>
        public static byte CurrentVersion1 = 1;
        /// <summary>
        /// CurrentVersion1 versions the system block and CurrentVersion2 versions the machine
        /// block. Deserialize rejects a system version above CurrentVersion1, but it checks the
        /// machine version against the literal 3 rather than CurrentVersion2. Machine versions 0 to
        /// 3 are therefore accepted while 2 is written.
        /// </summary>
        public static byte CurrentVersion2 = 2;

        /// <summary>
        /// Reads in the order Serialize writes. First comes the machine block with its version
        /// byte, through DeserializeHelper. Then come the system version byte and the system
        /// fields.
        /// </summary>
        public void Deserialize(MessageValidator messageValidator)
        {
            DeserializeHelper(messageValidator);

            // The system version is checked only after the whole machine block has been read. A
            // bad system version therefore throws after the machine members have already been
            // overwritten.
            version1 = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle);

            if (version1 > CurrentVersion1)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidVersion);
            }

            // The system block holds the name, memory model, startup time and uptime, in that
            // order. SystemVersion is not read here.
            SystemName = messageValidator.ValidateString();
            MemoryModel = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
            UtcStartupDateTime.DeserializeLengthAndBody(messageValidator);
            UpTimeSeconds = (long)messageValidator.ValidateUnsignedBinaryIntegralLong(Endian.EndianLittle);
        }

        /// <summary>
        /// These hold the version bytes last read by Deserialize, or the current versions from the
        /// constructor. They are consulted only by Deserialize's own checks.
        /// </summary>
        private byte version1;
        private byte version2;

        /// <summary>
        /// Reads the machine block. Fields common to all versions come first, then fields that
        /// exist only from version 2 and from version 3, each with a fallback for older senders.
        /// </summary>
        private void DeserializeHelper(MessageValidator messageValidator)
        {
            version2 = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.EndianLittle);
            if (version2 > 3)
            {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidVersion);
            }
            NumberOfProcessorThreads = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
            NumberOfProcessorCores = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
            // The deserializer is given the existing ProcessorInfoList object rather than a fresh
            // one. This relies on the constructor having created it.
            ProcessorInfoListSerializer.Deserialize(messageValidator, ProcessorInfoList, true);
            PhysicalMemory = (long)messageValidator.ValidateUnsignedBinaryIntegralLong(Endian.EndianLittle);
            FreeMemory = (long)messageValidator.ValidateUnsignedBinaryIntegralLong(Endian.EndianLittle);
            OsName = messageValidator.ValidateString();
            SchedulerInfo = messageValidator.ValidateString();
            ComputerName = messageValidator.ValidateString();
            MiddlewareVersion = messageValidator.ValidateString();
            MiddlewareDate = messageValidator.ValidateString();
            BoostVersion = messageValidator.ValidateString();
            // Version 2 added the affinity mask, the platform type and the numeric middleware
            // version. For older senders these are defaulted, and the numeric version is rebuilt
            // from the MiddlewareVersion string read above.
            if (version2 >= 2)
            {
                WindowsDpcProcessorAffinityMask = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
                PlatformType = (PlatformType)messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
                MiddlewareVersionValue = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
            }
            else
            {
                WindowsDpcProcessorAffinityMask = 0;
                PlatformType = PlatformType.PlatformTypeUnknown;
                string[] middlewareVersionNumbers = MiddlewareVersion.Split(".".ToCharArray());
                if (middlewareVersionNumbers.Length == 4)
                {
                    try
                    {
                        MiddlewareVersionValue = (uint)MakeVersionValue(int.Parse(middlewareVersionNumbers[0]),
                                                                        int.Parse(middlewareVersionNumbers[1]),
                                                                        int.Parse(middlewareVersionNumbers[2]),
                                                                        int.Parse(middlewareVersionNumbers[3]));
                    }
                    catch (Exception)
                    {
                        MiddlewareVersionValue = (uint)MakeVersionValue(0, 0, 0, 0);
                    }
                }
                else
                {
                    MiddlewareVersionValue = (uint)MakeVersionValue(0, 0, 0, 0);
                }
            }
            // Version 3 added the package count. For older senders it is derived from the core
            // count instead.
            if (version2 >= 3)
            {
                NumberOfProcessorPackages = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
            }
            else
            {
                // A core count of 0 is treated as unknown and replaced by the thread count.
                // Packages then copy the core count. For example, 8 threads and 0 cores give 8
                // cores and 8 packages, while 8 threads and 4 cores give 4 packages.
                if (NumberOfProcessorCores == 0)
                {
                    NumberOfProcessorCores = NumberOfProcessorThreads;
                }
                NumberOfProcessorPackages = NumberOfProcessorCores;
            }
        }

        /// <summary>
        /// The MachineFieldsMessage fields are written before the SystemFieldsMessage fields, matching the order in
        /// DeserializeGeneric.
        /// </summary>
        public void SerializeGeneric(MessageBuilder messageBuilder)
        {
            // Each block goes out in a single MessageReference.Serialize call, and the machine
            // block is written first.
            SerializeGenericHelper(messageBuilder);

            // Members are narrowed to their wire types here: MemoryModel to int and UpTimeSeconds
            // to uint. This matches the Field types declared in SystemFieldsMessage.
            MessageReference.Serialize(messageBuilder,
                new Reference<string>(SystemFieldsMessage.systemName, SystemName),
                new Reference<string>(SystemFieldsMessage.systemVersion, SystemVersion),
                new Reference<int>(SystemFieldsMessage.memoryModel, (int)MemoryModel),
                new Reference<DateTime>(SystemFieldsMessage.utcStartupDateTime, UtcStartupDateTime),
                new Reference<uint>(SystemFieldsMessage.upTimeSeconds, (uint)UpTimeSeconds));
        }

        private void SerializeGenericHelper(MessageBuilder messageBuilder)
        {
            // Pairs each of the 16 machine fields with its member value. It uses the same static
            // Field objects that DeserializeGenericHelper reads back, including L1CacheLineSize,
            // which the binary layout does not carry.
            MessageReference.Serialize(messageBuilder,
                new Reference<uint>(MachineFieldsMessage.numberOfProcessorThreads, (uint)NumberOfProcessorThreads),
                new Reference<uint>(MachineFieldsMessage.numberOfProcessorCores, (uint)NumberOfProcessorCores),
                new Reference<uint>(MachineFieldsMessage.numberOfProcessorPackages, (uint)NumberOfProcessorPackages),
                new Reference<IList<string>>(MachineFieldsMessage.processorInfoList, ProcessorInfoList),
                new Reference<uint>(MachineFieldsMessage.l1CacheLineSize, (uint)L1CacheLineSize),
                new Reference<ulong>(MachineFieldsMessage.physicalMemory, (ulong)PhysicalMemory),
                new Reference<ulong>(MachineFieldsMessage.freeMemory, (ulong)FreeMemory),
                new Reference<string>(MachineFieldsMessage.osName, OsName),
                new Reference<string>(MachineFieldsMessage.schedulerInfo, SchedulerInfo),
                new Reference<string>(MachineFieldsMessage.computerName, ComputerName),
                new Reference<uint>(MachineFieldsMessage.windowsDpcProcessorAffinityMask, (uint)WindowsDpcProcessorAffinityMask),
                new Reference<int>(MachineFieldsMessage.platformType, (int)PlatformType),
                new Reference<uint>(MachineFieldsMessage.middlewareVersionValue, (uint)MiddlewareVersionValue),
                new Reference<string>(MachineFieldsMessage.middlewareVersion, MiddlewareVersion),
                new Reference<string>(MachineFieldsMessage.middlewareDate, MiddlewareDate),
                new Reference<string>(MachineFieldsMessage.boostVersion, BoostVersion));
        }

        /// <summary>
        /// The machine block goes out at CurrentVersion2 (2), so the version-3 package count is not
        /// written. A reader then derives the package count from the core count. The system block
        /// follows at CurrentVersion1.
        /// </summary>
        public void Serialize(MessageBuilder messageBuilder)
        {
            SerializeHelper(messageBuilder, CurrentVersion2);
            Serialize(messageBuilder, CurrentVersion1);
        }

        /// <summary>
        /// The requested version is clamped to CurrentVersion1. For example, with CurrentVersion1
        /// at 1, a request for 5 writes 1. SystemVersion is appended only when the written version
        /// is at least 2.
        /// </summary>
        private void Serialize(MessageBuilder messageBuilder, byte version)
        {
            byte messageVersion;
            if (version > CurrentVersion1)
            {
                messageVersion = CurrentVersion1;
            }
            else
            {
                messageVersion = version;
            }
            messageBuilder.AppendByte(messageVersion, Endian.EndianLittle);
            messageBuilder.AppendString(SystemName);
            messageBuilder.AppendUInt((uint)MemoryModel, Endian.EndianLittle);
            UtcStartupDateTime.SerializeLengthAndBody(messageBuilder);
            messageBuilder.AppendULong((uint)UpTimeSeconds, Endian.EndianLittle);
            if (messageVersion >= 2)
            {
                messageBuilder.AppendString(SystemVersion);
            }
        }

        /// <summary>
        /// The requested version is clamped to CurrentVersion2. Fields are then appended in the
        /// exact order DeserializeHelper reads them, with the version-2 and version-3 groups added
        /// only when the written version reaches them.
        /// </summary>
        private void SerializeHelper(MessageBuilder messageBuilder, byte version)
        {
            byte messageVersion;
            if (version > CurrentVersion2)
            {
                messageVersion = CurrentVersion2;
            }
            else
            {
                messageVersion = version;
            }
            messageBuilder.AppendByte(messageVersion, Endian.EndianLittle);
            messageBuilder.AppendUInt((uint)NumberOfProcessorThreads, Endian.EndianLittle);
            messageBuilder.AppendUInt((uint)NumberOfProcessorCores, Endian.EndianLittle);
            ProcessorInfoListSerializer.Serialize(messageBuilder, ProcessorInfoList);
            messageBuilder.AppendULong((ulong)PhysicalMemory, Endian.EndianLittle);
            messageBuilder.AppendULong((ulong)FreeMemory, Endian.EndianLittle);
            messageBuilder.AppendString(OsName);
            messageBuilder.AppendString(SchedulerInfo);
            messageBuilder.AppendString(ComputerName);
            messageBuilder.AppendString(MiddlewareVersion);
            messageBuilder.AppendString(MiddlewareDate);
            messageBuilder.AppendString(BoostVersion);
            // These three values are written only at version 2 or above. This keeps the stream
            // readable by a version-1 reader, which stops after BoostVersion.
            if (messageVersion >= 2)
            {
                messageBuilder.AppendUInt((uint)WindowsDpcProcessorAffinityMask, Endian.EndianLittle);
                messageBuilder.AppendUInt((uint)PlatformType, Endian.EndianLittle);
                messageBuilder.AppendUInt((uint)MiddlewareVersionValue, Endian.EndianLittle);
            }
            if (messageVersion >= 3)
            {
                messageBuilder.AppendInt(NumberOfProcessorPackages, Endian.EndianLittle);
            }
        }

        #endregion

        /// <summary>
        /// Fills the members from the local .NET runtime. Values the runtime does not report are
        /// set to 0 or placeholder strings. SystemVersion, MemoryModel, UpTimeSeconds,
        /// L1CacheLineSize and UtcStartupDateTime are left unchanged.
        /// </summary>
        public void Populate()
        {
            SystemName = "n/a";
            // Environment.ProcessorCount counts logical processors. The core and package counts
            // are set to 0 below, which a version-2 reader would replace with this thread count.
            NumberOfProcessorThreads = Environment.ProcessorCount;
            NumberOfProcessorPackages = 0;
            NumberOfProcessorCores = 0;
            PhysicalMemory = 0;
            FreeMemory = 0;
            SchedulerInfo = "Not available";
            WindowsDpcProcessorAffinityMask = 0;
            MiddlewareVersionValue = 0;
            MiddlewareVersion = "n/a";
            MiddlewareDate = "n/a";
            BoostVersion = "n/a";
            OsName = global::System.Environment.OSVersion.ToString();
            // PlatformType is set to Windows whatever OS the process runs on, while OsName carries
            // the runtime's own OS description.
            PlatformType = PlatformType.PlatformTypeWindows;
            ComputerName = global::System.Environment.MachineName;

            // The placeholder is added only when the list is empty. Repeated calls therefore do
            // not add it again, and entries already in the list are kept.
            if (ProcessorInfoList.Count == 0)
            {
                ProcessorInfoList.Add("n/a");
            }
        }
    }
}
