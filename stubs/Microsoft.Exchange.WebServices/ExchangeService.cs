// Stand-in for the EWS Managed API and an Exchange server, not Microsoft's library: the service keeps its
// mailboxes in one JSON file on this machine, named by a file: Url. Only what HolidaySyncService calls is here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2013 }

    public enum ConnectingIdType { SmtpAddress }

    public enum WellKnownFolderName { Calendar, DeletedItems }

    public abstract class ExchangeCredentials { }

    public class WebCredentials : ExchangeCredentials
    {
        internal string Username { get; }

        /// <summary>
        /// The password is ignored in this stub, so any password works, unlike EWS, where
        /// WebCredentials carries it to the server for authentication.
        /// </summary>
        public WebCredentials(string username, string password)
        {
            Username = username;
        }
    }

    public class OAuthCredentials : ExchangeCredentials
    {
        internal string Token { get; }

        public OAuthCredentials(string token)
        {
            Token = token;
        }
    }

    public class ImpersonatedUserId
    {
        internal string Id { get; }

        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            Id = id;
        }
    }

    public class Mailbox
    {
        internal string Address { get; }

        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public static implicit operator Mailbox(string smtpAddress) => new Mailbox(smtpAddress);
    }

    public class FolderId
    {
        internal WellKnownFolderName FolderName { get; }
        internal Mailbox Mailbox { get; }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            FolderName = folderName;
            Mailbox = mailbox;
        }

        public static implicit operator FolderId(WellKnownFolderName folderName) => new FolderId(folderName, null);
    }

    public class ExchangeService
    {
        internal TimeZoneInfo TimeZone { get; }

        public int Timeout { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public Uri Url { get; set; }

        public ExchangeService(ExchangeVersion requestedServerVersion) : this(requestedServerVersion, TimeZoneInfo.Local) { }

        /// <summary>
        /// The requested version is ignored in this stub, unlike EWS, which sends it with every
        /// request.
        /// </summary>
        public ExchangeService(ExchangeVersion requestedServerVersion, TimeZoneInfo timeZone)
        {
            TimeZone = timeZone;
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return FindItems(parentFolderId, null, view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            var items = ItemsIn(Resolve(parentFolderId))
                .Where(item => searchFilter == null || searchFilter.Matches(item))
                .ToList<Item>();

            return new FindItemsResults<Item>(items, view.Offset, view.PageSize);
        }

        /// <summary>
        /// The stand-in returns every property with the items: nothing is left to load.
        /// </summary>
        public void LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet) { }

        /// <summary>
        /// The folder with its mailbox: the one named, else the impersonated user, else the credentials' user.
        /// </summary>
        internal FolderId Resolve(FolderId folderId)
        {
            var address = folderId.Mailbox?.Address;
            if (string.IsNullOrEmpty(address))
                address = ImpersonatedUserId?.Id ?? (Credentials as WebCredentials)?.Username;

            return new FolderId(folderId.FolderName, new Mailbox(address));
        }

        internal IEnumerable<Appointment> ItemsIn(FolderId folder)
        {
            return ExchangeStore.Read(this)
                .Where(data => data.Folder == folder.FolderName
                    && string.Equals(data.Mailbox, folder.Mailbox.Address, StringComparison.OrdinalIgnoreCase))
                .Select(data => new Appointment(this, data));
        }
    }
}
