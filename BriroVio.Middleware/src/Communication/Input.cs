using System;
using System.Collections.Generic;

using BriroVio.Middleware;
using BriroVio.Middleware.Communication.Udp;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Communication
{
    /// <summary>
    /// Name and specifications for an Input.
    /// </summary>
    public abstract class Input
    {
        /// <summary>
        /// Base settings for an Input; the only value it holds is the name.
        /// </summary>
        public class Settings
        {
            public string name;
            public Settings()
            {
            }
        };

        private Settings settings;

        /// <summary>
        /// Receives one message as a slice of a buffer: thisLength bytes starting at bytesOffset.
        /// </summary>
        public abstract void OnMessage(byte[] bytes, int bytesOffset, int thisLength);

        public Settings InputSettings
        {
            set { settings = value; }
            get { return settings; }
        }

        /// <summary>
        /// The name of the Input.
        /// </summary>
        public string InputName
        {
            // Throws if InputSettings has never been assigned, because settings is null until
            // then.
            get { return settings.name; }
        }

        protected Input() { }
    }

    /// <summary>
    /// The Udp Input specialization.  Inherit from this class to create an Input that will receive data according to the UDP configuration found in your applciation configuration file.
    /// </summary>
    public abstract class UdpInput : Input
    {
        public abstract void OnDatagramReceived();

        public abstract void OnEndOfPacket();

        protected UdpInput() { }

        /// <summary>
        /// Hides Input.Settings and adds the UDP receiver, service and interface values read from
        /// configuration.
        /// </summary>
        public class Settings : Input.Settings
        {
            public UdpReceiver.Settings udpReceiverSettings = new UdpReceiver.Settings();
        
            public string serviceId;

            public string interfaceAddress;

            public Settings(String name)
            {
                this.name = name;
            }

            public void Read(IDictionary<string, string> properties, String category)
            {
                // The category gets a trailing dot so keys read as "Category.ServiceId", with the
                // receiver settings under "Category.<name>UdpReceiver.".
                category = category + ".";

                udpReceiverSettings.Read(properties, category + this.name + "UdpReceiver.");

                // A key that is absent leaves serviceId null.
                serviceId = PropertiesUtils.GetProperty(properties, category + "ServiceId", null);
                interfaceAddress = PropertiesUtils.GetProperty(properties, category + "InterfaceAddress", null);
            }
        }
    }
}
