// Stand-in for the EWS Managed API and an Exchange server, not Microsoft's library: items and folders read from
// and written to the stand-in's JSON store. Only what HolidaySyncService calls is here.
using System;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum LegacyFreeBusyStatus { OOF }

    public enum ConflictResolutionMode { AlwaysOverwrite }

    public enum SendInvitationsOrCancellationsMode { SendToNone, SendOnlyToChanged }

    public enum DeleteMode { SoftDelete, MoveToDeletedItems }

    public class ItemId
    {
        private readonly string _uniqueId;

        public ItemId(string uniqueId)
        {
            _uniqueId = uniqueId;
        }

        public static implicit operator ItemId(string uniqueId) => new ItemId(uniqueId);

        public override string ToString() => _uniqueId;
    }

    public class Item
    {
        internal ExchangeService Service { get; }
        internal StoredItem Data { get; }

        internal Item(ExchangeService service, StoredItem data)
        {
            Service = service;
            Data = data;
        }

        public ItemId Id => Data.Id == null ? null : new ItemId(Data.Id);
        public FolderId ParentFolderId => new FolderId(Data.Folder, new Mailbox(Data.Mailbox));

        public string Subject
        {
            get => Data.Subject;
            set => Data.Subject = value;
        }

        public string Body
        {
            get => Data.Body;
            set => Data.Body = value;
        }

        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            // The property set is ignored and every stored field is loaded, whereas the EWS
            // Managed API loads only the properties the set names.
            var data = ExchangeStore.Read(service).FirstOrDefault(stored => stored.Id == id.ToString());
            if (data == null)
                throw new InvalidOperationException("The specified object was not found in the store.");

            return new Appointment(service, data);
        }

        /// <summary>
        /// Writes the changes back to the store.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            // Both modes are ignored: the stored copy is always overwritten and nothing is sent.
            // In the EWS Managed API, the server can refuse a conflicting change, depending on the
            // conflict mode, and can send meeting updates, depending on the send mode.
            ExchangeStore.Change(Service, items => ExchangeStore.Replace(items, Data));
        }

        /// <summary>
        /// MoveToDeletedItems moves the item to its mailbox's Deleted Items; SoftDelete removes it.
        /// </summary>
        public void Delete(DeleteMode deleteMode)
        {
            ExchangeStore.Change(Service, items =>
            {
                var stored = ExchangeStore.Replace(items, Data);
                if (deleteMode == DeleteMode.SoftDelete)
                    items.Remove(stored);
                else
                    stored.Folder = WellKnownFolderName.DeletedItems;
            });
        }
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service, new StoredItem()) { }

        internal Appointment(ExchangeService service, StoredItem data) : base(service, data) { }

        /// <summary>
        /// Start and End are in the service's time zone, kept in UTC.
        /// </summary>
        public DateTime Start
        {
            get => TimeZoneInfo.ConvertTimeFromUtc(Data.Start, Service.TimeZone);
            set => Data.Start = ToUtc(value);
        }

        public DateTime End
        {
            get => TimeZoneInfo.ConvertTimeFromUtc(Data.End, Service.TimeZone);
            set => Data.End = ToUtc(value);
        }

        public string Location
        {
            get => Data.Location;
            set => Data.Location = value;
        }

        public DateTime ReminderDueBy
        {
            get => Data.ReminderDueBy;
            set => Data.ReminderDueBy = value;
        }

        public LegacyFreeBusyStatus LegacyFreeBusyStatus
        {
            get => Data.LegacyFreeBusyStatus;
            set => Data.LegacyFreeBusyStatus = value;
        }

        public TimeZoneInfo StartTimeZone
        {
            get => Data.StartTimeZone == null ? null : TimeZoneInfo.FindSystemTimeZoneById(Data.StartTimeZone);
            set => Data.StartTimeZone = value?.Id;
        }

        public TimeZoneInfo EndTimeZone
        {
            get => Data.EndTimeZone == null ? null : TimeZoneInfo.FindSystemTimeZoneById(Data.EndTimeZone);
            set => Data.EndTimeZone = value?.Id;
        }

        /// <summary>
        /// The stand-in keeps no attendees: no appointment is a meeting.
        /// </summary>
        public bool IsMeeting => false;

        public static new Appointment Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            return (Appointment)Item.Bind(service, id, propertySet);
        }

        /// <summary>
        /// Saves a new appointment into the folder, with a new id.
        /// </summary>
        public void Save(FolderId destinationFolderId)
        {
            var folder = Service.Resolve(destinationFolderId);
            ExchangeStore.Change(Service, items =>
            {
                Data.Id = Guid.NewGuid().ToString("N");
                Data.Mailbox = folder.Mailbox.Address;
                Data.Folder = folder.FolderName;
                items.Insert(0, Data);
            });
        }

        private DateTime ToUtc(DateTime value)
        {
            return value.Kind == DateTimeKind.Unspecified ? TimeZoneInfo.ConvertTimeToUtc(value, Service.TimeZone) : value.ToUniversalTime();
        }
    }

    public class Folder
    {
        public FolderId Id { get; }
        /// <summary>
        /// The name is made from the folder enum, with only Deleted Items spelled out, while in the
        /// EWS Managed API it is the display name the server keeps for the folder.
        /// </summary>
        public string DisplayName => Id.FolderName == WellKnownFolderName.DeletedItems ? "Deleted Items" : Id.FolderName.ToString();

        internal ExchangeService Service { get; }

        internal Folder(ExchangeService service, FolderId id)
        {
            ExchangeStore.Read(service);
            Service = service;
            Id = service.Resolve(id);
        }

        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return new Folder(service, id);
        }
    }

    public class CalendarFolder : Folder
    {
        private CalendarFolder(ExchangeService service, FolderId id) : base(service, id) { }

        public static CalendarFolder Bind(ExchangeService service, FolderId id)
        {
            return new CalendarFolder(service, id);
        }

        public static new CalendarFolder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return new CalendarFolder(service, id);
        }

        /// <summary>
        /// The appointments that overlap the view's range.
        /// </summary>
        public FindItemsResults<Appointment> FindAppointments(CalendarView view)
        {
            var found = Service.ItemsIn(Id)
                .Where(appointment => appointment.Start < view.EndDate && appointment.End > view.StartDate)
                .Take(view.MaxItemsReturned)
                .ToList();

            return new FindItemsResults<Appointment>(found, 0, found.Count);
        }
    }
}
