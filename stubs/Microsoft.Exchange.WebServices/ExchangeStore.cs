// Stand-in for an Exchange server, not Microsoft's: the mailboxes of every user in one JSON file on this
// machine, named by the service's file: Url. Any other Url fails as an unreachable server would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Microsoft.Exchange.WebServices.Data
{
    internal class StoredItem
    {
        public string Id { get; set; }
        public string Mailbox { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public WellKnownFolderName Folder { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public DateTime ReminderDueBy { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get; set; }
        public string StartTimeZone { get; set; }
        public string EndTimeZone { get; set; }
    }

    /// <summary>
    /// Items are kept most recently changed first, the order in which they are found.
    /// </summary>
    internal static class ExchangeStore
    {
        internal static List<StoredItem> Read(ExchangeService service)
        {
            var file = FileOf(service);
            return File.Exists(file)
                ? JsonConvert.DeserializeObject<List<StoredItem>>(File.ReadAllText(file)) ?? new List<StoredItem>()
                : new List<StoredItem>();
        }

        internal static void Change(ExchangeService service, Action<List<StoredItem>> change)
        {
            var items = Read(service);
            change(items);
            File.WriteAllText(FileOf(service), JsonConvert.SerializeObject(items, Formatting.Indented));
        }

        /// <summary>
        /// Puts the changed item in place of the stored one, first in the store.
        /// </summary>
        internal static StoredItem Replace(List<StoredItem> items, StoredItem changed)
        {
            var index = items.FindIndex(stored => stored.Id == changed.Id);
            if (changed.Id == null || index < 0)
                throw new InvalidOperationException("The specified object was not found in the store.");

            items.RemoveAt(index);
            items.Insert(0, changed);
            return changed;
        }

        private static string FileOf(ExchangeService service)
        {
            if (service.Credentials is OAuthCredentials oauth && string.IsNullOrEmpty(oauth.Token))
                throw new WebException("The request failed. The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);

            if (service.Url == null || !service.Url.IsFile)
                throw new WebException("The request failed. Unable to connect to the remote server " + service.Url, WebExceptionStatus.ConnectFailure);

            return service.Url.LocalPath;
        }
    }
}
