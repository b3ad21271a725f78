using System;
using System.Collections.Generic;

namespace Selrolor.Belvinia
{
    public abstract class Entity : IDictConvertable
    {
        public string Id { get; set; }

        public virtual IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            if (Id != null) dict["id"] = Id;
            return dict;
        }
    }

    //
    // A resource of the application (items, settings, files, ...), identified by its label.
    //
    public abstract class BaseResource : Entity
    {
        public string AuthorAccountId { get; set; }
        public string ApplicationId { get; set; }
        public string Description { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
        public bool? IsPublic { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public IDictionary<string, object> Properties { get; set; }

        public override IDictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            dict["label"] = Label;
            dict["resource_type"] = Type;
            if (ApplicationId != null) dict["application_id"] = ApplicationId;
            if (Description != null) dict["description"] = Description;
            if (IsPublic != null) dict["is_public"] = IsPublic.Value;
            if (Properties != null) dict["properties"] = Properties;
            return dict;
        }
    }
}
