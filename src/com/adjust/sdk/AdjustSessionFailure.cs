/*
 * Holds the data of a failed session report, read from a JSON string. The JSON constructor copies
 * adid, message and timestamp through AdjustUtils, converts the will-retry text to a bool, and
 * then turns the nested JSON response object into a dictionary. The parameterless constructor
 * leaves everything at its default for the setters. GetJsonResponse turns that dictionary back
 * into compact text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk {
    public class AdjustSessionFailure {
        public AdjustSessionFailure() {
        }

        public AdjustSessionFailure(string jsonString) {
            JSONNode jsonNode = JSON.Parse(jsonString);
            // Text that does not parse leaves the strings null and WillRetry false.
            if (jsonNode == null) {
                return;
            }
            this.Adid = AdjustUtils.GetJsonString(jsonNode, AdjustUtils.KeyAdid);
            this.Message = AdjustUtils.GetJsonString(jsonNode, AdjustUtils.KeyMessage);
            this.Timestamp = AdjustUtils.GetJsonString(jsonNode, AdjustUtils.KeyTimestamp);
            // Convert.ToBoolean accepts true or false in any letter case. A null string gives
            // false, and any other text throws FormatException.
            this.WillRetry = System.Convert.ToBoolean(
                AdjustUtils.GetJsonString(jsonNode, AdjustUtils.KeyWillRetry));

            JSONNode jsonResponseNode = jsonNode[AdjustUtils.KeyJsonResponse];
            // A missing or non-object response leaves JsonResponse null while the other fields
            // stay set.
            if (jsonResponseNode == null) {
                return;
            }
            if (jsonResponseNode.AsObject == null) {
                return;
            }
            this.JsonResponse = new Dictionary<string, object>();
            AdjustUtils.WriteJsonResponseDictionary(jsonResponseNode.AsObject, this.JsonResponse);
        }

        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public bool WillRetry { get; set; }
        public Dictionary<string, object> JsonResponse { get; set; }

        /// <summary>
        /// Replaces any existing JsonResponse with a new dictionary built from the given text.
        /// </summary>
        public void BuildJsonResponseFromString(string jsonResponseString) {
            JSONNode jsonResponse = JSON.Parse(jsonResponseString);
            if (jsonResponse == null) {
                return;
            }
            this.JsonResponse = new Dictionary<string, object>();
            AdjustUtils.WriteJsonResponseDictionary(jsonResponse.AsObject, this.JsonResponse);
        }

        public string GetJsonResponse() {
            return AdjustUtils.GetJsonResponseCompact(this.JsonResponse);
        }
    }
}
