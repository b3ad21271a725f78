using System;
using System.Collections.Generic;

namespace FenvaLin.Player {

    /// <summary>
    /// Each save has two parts, the main data and the additional data. Each part can be read and
    /// written either as a JSON string or as a JSON object.
    /// </summary>
    public interface ISavedData 
    {
        /// <summary>
        /// Tag used to save this data on disk
        /// </summary>
        String Tag {
            // The tag is settable, so it is not fixed for the life of an instance.
            get;
            set;
        }


        /// <summary>
        /// Timestamp of the last save
        /// </summary>
        String Timestamp {
            // The timestamp is kept as a string, so its format is up to the implementer.
            get;
            set;
        }

        /// <summary>
        /// Loads the object's data from a JSON string
        /// </summary>
        void LoadFromJSON(String json);

        /// <summary>
        /// Load object's additional information from a JSON string.
        /// </summary>
        void LoadFromJSONAdditionalData(String json);

        /// <summary>
        /// Saves the object's data to a JSON string.
        /// </summary>
        String SaveToJSON();
        /// <summary>
        /// Saves the object's data to a JSON object.
        /// </summary>
        Dictionary<String, Object> SaveToJSONObject();

        /// <summary>
        /// Saves the object's additional data to a JSON string.
        /// </summary>
        String SaveToJSONAdditionalData();

        /// <summary>
        /// Saves the object's additional data to a JSON object.
        /// </summary>
        Dictionary<String, Object> SaveToJSONObjectAdditionalData();

        /// <summary>
        /// Loads the object's data from a JSON object
        /// </summary>
        void LoadFromJSONObject(Object json);


        /// <summary>
        /// Load object's additional information from a JSON object.
        /// </summary>
        void LoadFromJSONObjectAdditionalData(Object json);
    }
}
