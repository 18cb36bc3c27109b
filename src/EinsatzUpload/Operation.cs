/*
 * Describes an operation as it is serialized to JSON for upload: top-level fields, a nested
 * position with string coordinates, optional key/value properties and two enums.
 */
using System;
using System.Collections.Generic;

namespace EinsatzUpload.Model
{
    public class OperationModel
    {
        /// <summary>
        /// With no converter attribute, Newtonsoft writes this enum as a number, so the explicit
        /// values 0 to 3 are what the body carries.
        /// </summary>
        public enum OperationStatus
        {
            New = 0,
            Update = 1,
            Cancel = 2,
            Close = 3
        }

        public DateTime Start { get; set; }

        public string Keyword { get; set; }

        public string Address { get; set; }

        public string Facts { get; set; }
        
        public string Number { get; set; }

        public string Ric { get; set; }

        public PositionModel Position { get; set; }

        public List<OperationPropertyModel> Properties { get; set; }

        public OperationStatus Status { get; set; }

        public class PositionModel
        {
            public string Latitude { get; set; }
            public string Longitude { get; set; }
        }

        public class OperationPropertyModel
        {
            public string Key { get; set; }

            public string Value { get; set; }
        }


        /// <summary>
        /// Unlike the status, this enum is sent by name in the query string rather than in the
        /// body.
        /// </summary>
        public enum UpdateStrategy
        {
            None,
            ByNumber,
            ByAddress,
            ByPosition
        }
    }
}
