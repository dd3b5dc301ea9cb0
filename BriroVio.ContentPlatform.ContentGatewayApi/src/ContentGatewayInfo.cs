/*
 * Holds the gateway's session details: a flag byte whose bits mark which of three services
 * changed, a version string, availability booleans for those services, and conflation, system and
 * permission-level objects. Each of those three objects is created on first read of its property
 * and the same instance is returned afterward. Callers can therefore fill it in place and never
 * receive null from the getter.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Service;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class ContentGatewayInfo
    {
        /// <summary>
        /// Bits combine with OR; for example 0x01 | 0x04 = 0x05 marks both the history and the news
        /// server services as changed.
        /// </summary>
        public const byte FlagNone = 0x00;
        public const byte FlagHistoryServiceChanged = 0x01;
        public const byte FlagSymbolDirectoryServiceChanged = 0x02;
        public const byte FlagNewsServerServiceChanged = 0x04;

        public byte Flags;

        public string Version;

        public ConflationInfo ConflationInfo {

            get
            {
                if (conflationInfo == null)
                {
                    conflationInfo = new ConflationInfo();
                }

                return conflationInfo;
            }

        }

        public SystemInfo SystemInfo {

            get
            {
                if (systemInfo == null)
                {
                    systemInfo = new SystemInfo();
                }

                return systemInfo;
            }

        }

        /// <summary>
        /// Backed by a List&lt;byte&gt;; bytes added through the returned reference stay in this
        /// object.
        /// </summary>
        public IList<byte> PermissionLevelList {

            get 
            {
                if (permissionLevelList == null)
                {
                    permissionLevelList = new List<byte>();
                }

                return permissionLevelList;
            }
            
        }

        public bool IsHistoryServiceAvailable;
        public bool IsSymbolDirectoryServiceAvailable;
        public bool IsNewsServerServiceAvailable;

        private ConflationInfo conflationInfo;
        private SystemInfo systemInfo;
        private IList<byte> permissionLevelList;

    }
}
