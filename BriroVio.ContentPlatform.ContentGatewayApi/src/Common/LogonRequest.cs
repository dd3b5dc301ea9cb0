/*
 * Builds the logon request sent when the service is opened: Serialize writes the base open-service
 * fields, then a logon-version byte, then the credential and client-description fields in one of
 * two layouts. The version comes from an application setting and falls back to ClientLogonVersion
 * when the setting is absent, unparsable or above ServerLogonVersion. Versions below
 * ServerLogonVersion use SerializeVersioned, a fixed positional byte sequence; version
 * ServerLogonVersion uses SerializeGeneric, which writes tagged fields from the nested Message
 * table and adds UserContext. Both layouts take the executable name and a lazily gathered
 * system-information snapshot from the running process.
 */
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.GenericMessage;
using BriroVio.Middleware.Service;
using BriroVio.Middleware.System;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class LogonRequest : OpenServiceRequest
    {
        // The in-process request that has the router service open the circuit and send the logon.
        public const int MessageType = BriroVio.Middleware.BrivaTec.MiddlewareMessageTypes.RouterRequestInitialize;
        public const long IgnorePasswordFlag = 0x04;
        public string UserId = "";
        public string Password = "";
        public string ApiInfo = "";
        public string UserContext = "";
        /// <summary>
        /// Written as the client UUID by both layouts; this class never assigns it, so the caller
        /// sets it before Serialize.
        /// </summary>
        public Uuid Uuid;
        /// <summary>
        /// Sent as a uint, so only the low 32 bits reach the wire; the LogonFlag bit values below
        /// can be combined here, e.g. DisconnectExisting | ValidateSessionId = 0x03.
        /// </summary>
        public long LogonFlags;

        public UserTypeEnum UserType { get { return UserTypeEnum.UserTypeCSharpApi; } }
        public const long LogonFlagNone = 0x00;        
        public const long LogonFlagDisconnectExisting = 0x01;  
        public const long LogonFlagValidateSessionId = 0x02;        
        /// <summary>
        /// ClientLogonVersion (4) is the fallback; ServerLogonVersion (5) is both the highest value
        /// accepted from configuration and the version that selects the generic layout.
        /// </summary>
        public const byte ClientLogonVersion = 4;
        public const byte ServerLogonVersion = 5;
        public const byte ClientProtocolVersion = 9;
        SystemInfo clientSystemInfo = null;
        public SystemInfo ClientSystemInfo
        {
            get
            {
                // Gathered once on first access and cached, so later serializations reuse the same
                // snapshot.
                if (clientSystemInfo == null)
                {
                    clientSystemInfo = new SystemInfo();
                    clientSystemInfo.Populate();
                }
                return clientSystemInfo;
            }
        }

        // Constructor
        public LogonRequest()
        {
            // Reports the version of the assembly that contains this class as the API info string.
            ApiInfo = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        // Serialize
        public override void Serialize(MessageBuilder messageBuilder)
        {
            // Null strings become empty so neither layout is handed a null to write.
            if (UserId == null)
            {
                UserId = "";
            }

            if (Password == null || Password.Length == 0)
            {
                Password = "";
            }

            if (UserContext == null)
            {
                UserContext = "";
            }

            byte logonVersion;
            string serverVersionString = ConfigurationManager.AppSettings["MelvilixContentGatewayApiLogonVersion"];
            if (serverVersionString == null)
            {
                logonVersion = ClientLogonVersion; 
            }
            else
            {
                try
                {
                    logonVersion = byte.Parse(serverVersionString);
                    // Example: a setting of "7" parses but exceeds 5, so 4 is used; "5" is kept
                    // and selects the generic layout; "abc" throws FormatException and falls back
                    // to 4.
                    if (logonVersion > ServerLogonVersion)
                    {
                        logonVersion = ClientLogonVersion;
                    }
                }
                catch (FormatException)
                {
                    logonVersion = ClientLogonVersion;                    
                }
            }

            // The base fields go first, followed by the version byte that tells which of the two
            // layouts follows it.
            base.Serialize(messageBuilder);

            messageBuilder.AppendByte(logonVersion);

            // After the clamping above the version is 0 to 5, so 0 through 4 take the positional
            // layout and only 5 takes the tagged one.
            if (logonVersion < ServerLogonVersion)
            {
                SerializeVersioned(messageBuilder);
            }
            else
            {
                SerializeGeneric(messageBuilder);
            }
        }

        public void SerializeVersioned(MessageBuilder messageBuilder)
        {
            // Order here is positional: protocol and time-series versions, credentials, API info,
            // user type, executable name, system info, address placeholder, UUID, flags, and
            // finally the symbol-directory version; reordering changes the wire format, and
            // UserContext is not sent in this layout.
            messageBuilder.AppendByte(ClientProtocolVersion);
            // time series protocol version
            messageBuilder.AppendByte(2); 
            messageBuilder.AppendString(UserId);
            messageBuilder.AppendString(Password);
            messageBuilder.AppendString(ApiInfo);
            messageBuilder.AppendByte((byte)UserType);
            string executableName = ExecutableName;
            messageBuilder.AppendString(executableName);
            ClientSystemInfo.Serialize(messageBuilder);
            messageBuilder.AppendUInt(0); // client Ip address
            Uuid.Serialize(messageBuilder);
            messageBuilder.AppendUInt((uint)LogonFlags);  // logon flags ( disconnect/validate )
            messageBuilder.AppendByte(2);  // symbol directory protocol version
        }

        /// <summary>
        /// Any exception while reading the main module's name yields an empty string, so logon
        /// serialization continues without it.
        /// </summary>
        private static string ExecutableName
        {
            get
            {
                string executableName = "";
                try
                {
                    executableName = Process.GetCurrentProcess().MainModule.ModuleName;
                }
                catch (Exception)
                {
                }
                return executableName;
            }
        }

        /// <summary>
        /// Tag table for the generic layout: each entry pairs a numeric tag from 1 to 13 with a
        /// wire type and traits, and SerializeGeneric supplies one value per entry; only
        /// userContext also carries HasDefault.
        /// </summary>
        private class Message
        {
            internal static Field<byte> protocolVersion = new Field<byte>(1, FieldType.Integer, FieldTraits.Required);
            internal static Field<byte> timeSeriesProtocolVersion = new Field<byte>(2, FieldType.Integer, FieldTraits.Required);
            internal static Field<byte> symbolDirectoryProtocolVersion = new Field<byte>(3, FieldType.Integer, FieldTraits.Required);
            internal static Field<string> userId = new Field<string>(4, FieldType.String, FieldTraits.Required);
            internal static Field<string> password = new Field<string>(5, FieldType.String, FieldTraits.Required);
            internal static Field<string> apiInfo = new Field<string>(6, FieldType.String, FieldTraits.Required);
            internal static Field<string> executableName = new Field<string>(7, FieldType.String, FieldTraits.Required);
            internal static Field<byte> userType = new Field<byte>(8, FieldType.Integer, FieldTraits.Required);
            internal static Field<SystemInfo> clientSystemInfo = new Field<SystemInfo>(9, new SystemInfoContentTypeHelper(), FieldTraits.Required);
            internal static Field<Address> clientAddress = new Field<Address>(10, FieldType.Message, FieldTraits.Required);
            internal static Field<Uuid> clientUuid = new Field<Uuid>(11, FieldType.Binary, FieldTraits.Required);
            internal static Field<uint> logonFlags = new Field<uint>(12, FieldType.UnsignedInteger, FieldTraits.Required);
            internal static Field<string> userContext = new Field<string>(13, FieldType.String, FieldTraits.Required | FieldTraits.HasDefault);
        }

        private void SerializeGeneric(MessageBuilder messageBuilder)
        {
            // Writes all thirteen tagged values in one call; unlike the positional layout it
            // includes UserContext, and the client address is a freshly constructed Address.
            MessageReference.Serialize(messageBuilder,
                new Reference<byte>(Message.protocolVersion, ClientProtocolVersion),
                new Reference<byte>(Message.timeSeriesProtocolVersion, 2),
                new Reference<byte>(Message.symbolDirectoryProtocolVersion, 2),
                new Reference<string>(Message.userId, UserId),
                new Reference<string>(Message.password, Password),
                new Reference<string>(Message.apiInfo, ApiInfo),
                new Reference<string>(Message.executableName, ExecutableName),
                new Reference<byte>(Message.userType, (byte)UserType),
                new Reference<SystemInfo>(Message.clientSystemInfo, ClientSystemInfo),
                new Reference<Address>(Message.clientAddress, new Address()), // Client Ip address
                new Reference<Uuid>(Message.clientUuid, Uuid),
                new Reference<uint>(Message.logonFlags, (uint)LogonFlags),
                new Reference<string>(Message.userContext, UserContext)
            );
        }
    }
}
