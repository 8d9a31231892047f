/*
 * Caches session values per eId in one process-wide dictionary, fetching from the API's cabinet
 * client only on a miss and dropping entries once their expiry has passed. GetSessionValueByEid
 * fetches when the key is absent and stores the result through SetSessionValueInDictionary, which
 * skips null or empty values. It then always reads back through
 * GetSessionValueFromDictionaryByEid, which applies the expiry check. The dictionary is created
 * lazily, so callers never have to initialize it first.
 */
using ZentaNorRestAPIClient;
using ZentaNorRestAPIClient.Models;
using System;
using System.Collections.Generic;

namespace callaTix.Infrastructure
{
    public static class EnhancedSecurityHelper
    {
        /// <summary>
        /// Shared by every caller in the process; it can be null before first use or after a reset
        /// through the public setter, so each method that reads it calls
        /// CheckInitSessionValuesDictionary first.
        /// </summary>
        public static Dictionary<string, NdSessionValueInfo> SessionValuesDictionary { get; set; }

        private static void CheckInitSessionValuesDictionary()
        {
            if (SessionValuesDictionary == null)
            {
                SessionValuesDictionary = new Dictionary<string, NdSessionValueInfo>();
            }
        }

        public static void SetSessionValueInDictionary(string eId, NdSessionValueInfo sessionValueInfo)
        {
            // A null info or an empty sessionValue is not cached, so the next GetSessionValueByEid
            // for this eId calls the API again.
            if (sessionValueInfo == null || string.IsNullOrEmpty(sessionValueInfo.sessionValue))
            {
                return;
            }

            CheckInitSessionValuesDictionary();

            // Overwrites any existing entry, so the most recently stored value for an eId wins.
            if (SessionValuesDictionary.ContainsKey(eId))
            {
                SessionValuesDictionary[eId] = sessionValueInfo;
            }
            else
            {
                SessionValuesDictionary.Add(eId, sessionValueInfo);
            }
        }

        private static NdSessionValueInfo GetSessionValueFromDictionaryByEid(string eId)
        {
            CheckInitSessionValuesDictionary();

            if (eId != null && SessionValuesDictionary.ContainsKey(eId))
            {
                NdSessionValueInfo sessionValueInfo = SessionValuesDictionary[eId];
                // Expiry is compared in local time; an expired entry is removed and null returned,
                // so the following GetSessionValueByEid call refetches it.
                if (sessionValueInfo.eIdExp.ToLocalTime() < DateTime.Now)
                {
                    SessionValuesDictionary.Remove(eId);
                    return null;
                }

                return sessionValueInfo;
            }

            return null;
        }

        public static NdSessionValueInfo GetSessionValueByEid(API api, string eId)
        {
            CheckInitSessionValuesDictionary();
            if (eId != null)
            {
                if (!SessionValuesDictionary.ContainsKey(eId))
                {
                    // Blocks on the async call through Result. A stored but expired entry still
                    // counts as present here, so no fetch happens; the read below evicts it and
                    // returns null.
                    var sessionValueInfo = api.cabinet.GetMileVioSessionValue(eId).Result;
                    SetSessionValueInDictionary(eId, sessionValueInfo);
                }

                return GetSessionValueFromDictionaryByEid(eId);
            }

            return null;
        }
    }
}
