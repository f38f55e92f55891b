// Stand-in for the EWS Managed API and an Exchange server, not Microsoft's library: property sets, views,
// search filters and results. Only what HolidaySyncService calls is here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public enum ItemTraversal { Shallow }

    public enum LogicalOperator { And, Or }

    public class PropertyDefinition
    {
        private readonly Func<Item, object> _value;

        internal PropertyDefinition(Func<Item, object> value = null)
        {
            _value = value ?? (item => null);
        }

        internal object ValueOf(Item item) => _value(item);
    }

    public class ItemSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition(item => item.Id);
        public static readonly PropertyDefinition ParentFolderId = new PropertyDefinition(item => item.ParentFolderId);
        public static readonly PropertyDefinition Subject = new PropertyDefinition(item => item.Subject);
        public static readonly PropertyDefinition Body = new PropertyDefinition(item => item.Body);
        /// <summary>
        /// This property and DateTimeCreated read as null for every item in this stub, unlike EWS,
        /// which returns the item's received and created times.
        /// </summary>
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition();
        public static readonly PropertyDefinition DateTimeCreated = new PropertyDefinition();
    }

    public class AppointmentSchema : ItemSchema
    {
        public static readonly PropertyDefinition Start = new PropertyDefinition(item => ((Appointment)item).Start);
        public static readonly PropertyDefinition End = new PropertyDefinition(item => ((Appointment)item).End);
        public static readonly PropertyDefinition Location = new PropertyDefinition(item => ((Appointment)item).Location);
    }

    public class FolderSchema
    {
        /// <summary>
        /// DisplayName reads as null in this stub, unlike EWS, which returns the folder's name.
        /// </summary>
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition();
    }

    /// <summary>
    /// The stand-in always returns every property; a property set is only kept.
    /// </summary>
    public class PropertySet
    {
        public PropertySet(params PropertyDefinition[] additionalProperties) { }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinition[] additionalProperties) { }
    }

    public class ItemView
    {
        internal int PageSize { get; }

        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
        public ItemTraversal Traversal { get; set; }

        public ItemView(int pageSize)
        {
            PageSize = pageSize;
        }
    }

    public class CalendarView
    {
        internal DateTime StartDate { get; }
        internal DateTime EndDate { get; }
        internal int MaxItemsReturned { get; }

        public PropertySet PropertySet { get; set; }

        public CalendarView(DateTime startDate, DateTime endDate, int maxItemsReturned)
        {
            StartDate = startDate;
            EndDate = endDate;
            MaxItemsReturned = maxItemsReturned;
        }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(Item item);

        /// <summary>
        /// The property's text holds the value, ignoring case.
        /// </summary>
        public class ContainsSubstring : SearchFilter
        {
            private readonly PropertyDefinition _property;
            private readonly string _value;

            public ContainsSubstring(PropertyDefinition propertyDefinition, string value)
            {
                _property = propertyDefinition;
                _value = value;
            }

            internal override bool Matches(Item item)
            {
                var text = _property.ValueOf(item) as string;
                return text != null && text.IndexOf(_value, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        public class IsEqualTo : SearchFilter
        {
            private readonly PropertyDefinition _property;
            private readonly object _value;

            public IsEqualTo(PropertyDefinition propertyDefinition, object value)
            {
                _property = propertyDefinition;
                _value = value;
            }

            internal override bool Matches(Item item) => Equals(_property.ValueOf(item), _value);
        }

        public class SearchFilterCollection : SearchFilter
        {
            private readonly LogicalOperator _logicalOperator;
            private readonly SearchFilter[] _filters;

            public SearchFilterCollection(LogicalOperator logicalOperator, params SearchFilter[] searchFilters)
            {
                _logicalOperator = logicalOperator;
                _filters = searchFilters;
            }

            internal override bool Matches(Item item)
            {
                return _logicalOperator == LogicalOperator.And
                    ? _filters.All(filter => filter.Matches(item))
                    : _filters.Any(filter => filter.Matches(item));
            }
        }
    }

    /// <summary>
    /// One page of the found items.
    /// </summary>
    public class FindItemsResults<T> : IEnumerable<T>
    {
        public Collection<T> Items { get; }
        public int TotalCount { get; }
        public bool MoreAvailable { get; }

        internal FindItemsResults(IList<T> found, int offset, int pageSize)
        {
            Items = new Collection<T>(found.Skip(offset).Take(pageSize).ToList());
            TotalCount = found.Count;
            MoreAvailable = offset + Items.Count < found.Count;
        }

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
