using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Selrolor.Belvinia.Entities;

namespace Selrolor.Belvinia
{
    public enum PropertyCastTypes
    {
        String,
        Integer,
        Float,
        Boolean,
        DateTime,
    }
}

namespace Selrolor.Belvinia.Services
{
    public enum SortOrders
    {
        Ascending,
        Descending,
    }

    public class OrderBy
    {
        public EntityField Field { get; private set; }
        public SortOrders Order { get; private set; }

        public OrderBy(EntityField field, SortOrders order = SortOrders.Ascending)
        {
            Field = field;
            Order = order;
        }
    }

    public class Filter
    {
        public string Value { get; set; }
    }

    //
    // Filters by query parameter name: a field ("account_id"), a property ("properties.Name"),
    // with an optional comparison ("__gte") and cast (":integer").
    //
    public class Filters : Dictionary<string, Filter>
    {
        public void SetFieldFilter(EntityField field, object value, string comparison = null)
        {
            this[FilterName(field.Value, comparison, null)] = new Filter { Value = QueryStringFactory.ToText(value) };
        }

        public void SetPropertyFilter(string name, object value, PropertyCastTypes? castType = null, string comparison = null)
        {
            this[FilterName("properties." + name, comparison, castType)] = new Filter { Value = QueryStringFactory.ToText(value) };
        }

        public void SetPropertyFilterBetween(string name, object min, object max, PropertyCastTypes? castType = null)
        {
            SetPropertyFilter(name, min, castType, "gte");
            SetPropertyFilter(name, max, castType, "lte");
        }

        private static string FilterName(string name, string comparison, PropertyCastTypes? castType)
        {
            if (comparison != null) name += "__" + comparison;
            if (castType != null) name += ":" + castType.Value.ToString().ToLowerInvariant();
            return name;
        }
    }

    //
    // Selection of entities in a listing: filters, order, paging.
    //
    public class Criteria
    {
        public Filters Filters { get; private set; }
        public OrderBy OrderBy { get; set; }
        public uint? Limit { get; set; }
        public uint? Offset { get; set; }

        public Criteria()
        {
            Filters = new Filters();
        }

        public void SetFieldFilter(EntityField field, object value, string comparison = null)
        {
            Filters.SetFieldFilter(field, value, comparison);
        }

        public void SetPropertyFilter(string name, object value, PropertyCastTypes? castType = null, string comparison = null)
        {
            Filters.SetPropertyFilter(name, value, castType, comparison);
        }

        public void SetPropertyFilterBetween(string name, object min, object max, PropertyCastTypes? castType = null)
        {
            Filters.SetPropertyFilterBetween(name, min, max, castType);
        }

        public virtual IList<KeyValuePair<string, string>> ToParameters()
        {
            var parameters = new List<KeyValuePair<string, string>>();
            foreach (var filter in Filters)
            {
                parameters.Add(new KeyValuePair<string, string>(filter.Key, filter.Value.Value));
            }
            if (OrderBy != null)
            {
                var prefix = OrderBy.Order == SortOrders.Descending ? "-" : "";
                parameters.Add(new KeyValuePair<string, string>("order_by", prefix + OrderBy.Field.Value));
            }
            if (Limit != null) parameters.Add(new KeyValuePair<string, string>("limit", QueryStringFactory.ToText(Limit.Value)));
            if (Offset != null) parameters.Add(new KeyValuePair<string, string>("offset", QueryStringFactory.ToText(Offset.Value)));
            return parameters;
        }
    }

    public class ProfileCriteria : Criteria
    {
        public bool? IncludeInventories { get; set; }

        public override IList<KeyValuePair<string, string>> ToParameters()
        {
            var parameters = base.ToParameters();
            if (IncludeInventories != null) parameters.Add(new KeyValuePair<string, string>("include_inventories", QueryStringFactory.ToText(IncludeInventories.Value)));
            return parameters;
        }
    }

    public class ScoreCriteria : Criteria
    {
        public IList<string> JoinWithProfileData { get; set; }

        public override IList<KeyValuePair<string, string>> ToParameters()
        {
            var parameters = base.ToParameters();
            if (JoinWithProfileData != null) parameters.Add(new KeyValuePair<string, string>("join_with_profile_data", string.Join(",", JoinWithProfileData)));
            return parameters;
        }
    }

    public class ResourceCriteria : Criteria
    {
        public uint? Version { get; set; }

        public override IList<KeyValuePair<string, string>> ToParameters()
        {
            var parameters = base.ToParameters();
            if (Version != null) parameters.Add(new KeyValuePair<string, string>("version", QueryStringFactory.ToText(Version.Value)));
            return parameters;
        }
    }

    public class ScoreFilteringParameters
    {
        public string LeaderboardId { get; set; }
        public uint? Limit { get; set; }
        public uint? Offset { get; set; }
        public IList<string> WithProfileData { get; set; }
        public string RelationId { get; set; }
        public IEnumerable<string> ProfileIds { get; set; }
    }

    public interface IQueryStringFactory
    {
        string FromCriteria(Criteria criteria);
        string FromSimpleParameters(string name, string value);
    }

    public class QueryStringFactory : IQueryStringFactory
    {
        public string FromCriteria(Criteria criteria)
        {
            var text = new StringBuilder();
            foreach (var parameter in criteria.ToParameters())
            {
                if (text.Length > 0) text.Append('&');
                text.Append(FromSimpleParameters(parameter.Key, parameter.Value));
            }
            return text.ToString();
        }

        public string FromSimpleParameters(string name, string value)
        {
            return Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? "");
        }

        internal static string ToText(object value)
        {
            if (value == null) return "";
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is DateTime) return Utils.Utils.ToISODateTimeFormat((DateTime)value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
