using System;
using Newtonsoft.Json;
using PeopleCommon.Utilities;

namespace People.Api
{
    /// <summary>
    /// Class that provides extend information about API result information
    /// </summary>
    public class ApiResult
    {
        /// <summary>
        /// Error message
        /// </summary>
        public string Message { get; protected set; }
        /// <summary>
        /// Statius code
        /// </summary>
        public int Status { get; private set; }
        /// <summary>
        /// Data
        /// </summary>
        public dynamic RawData { get; private set; }
        /// <summary>
        /// having error or not
        /// </summary>
        public bool IsError { get; private set; }
        /// <summary>
        /// Returns if operation was successful
        /// </summary>
        public bool Successful => (Status == 0);
        /// <summary>
        /// Returns if operation did not find any record
        /// </summary>
        public bool NoRecordFound => (Status == 10);

        /// <summary>
        /// Extended call result
        /// </summary>
        public ApiResult() { }

        /// <summary>
        /// Extended api call result
        /// </summary>
        /// <param name="apiData">Raw response</param>
        public ApiResult(object apiData)
        {
            Init(apiData);
        }

        /// <summary>
        /// Initialize extended call result class
        /// </summary>
        /// <param name="rawData">Raw Api data</param>
        protected void Init(dynamic rawData)
        {
            // rawData must expose Message, Status and isError, with a lowercase i. A missing
            // member throws at runtime.
            RawData = rawData;
            Message = rawData.Message.ToString();
            // Successful and NoRecordFound are derived from this value: 0 means success and 10
            // means no record. IsError is a separate flag.
            Status = TypeConversions.ToInt(rawData.Status.ToString());
            IsError = TypeConversions.ToBool(rawData.isError.ToString());
        }
    }

    /// <summary>
    /// Class that provides extend information about API result information
    /// </summary>
    public class ApiResult<T> : ApiResult where T : new()
    {
        /// <summary>
        /// Object data returned
        /// </summary>
        public T Data { get; } = new T();

        /// <summary>
        /// Creates extended result for a given API result and parse data
        /// </summary>
        /// <param name="apiData">Raw response</param>
        /// <param name="parseDataFunc">Function that takes raw object data and parse it for a given type</param>        
        public ApiResult(dynamic apiData, Func<object, T> parseDataFunc)
        {
            Init(apiData);
            // Data is parsed only when Status is 0 and isError is false. Otherwise it stays as the
            // new T() instance, not null.
            if (!Successful || IsError) return;
            // The parse function receives the whole raw response, not just its Result member.
            Data = parseDataFunc(apiData);
        }

        /// <summary>
        /// Creates extended result for a given API result and parse data
        /// </summary>
        /// <param name="data">Raw response</param>
        public ApiResult(dynamic data)
        {
            Init(data);
            if (!Successful || IsError) return;
            // Only the text of the Result member is deserialized, so Result must serialize to JSON
            // that matches T.
            Data = JsonConvert.DeserializeObject<T>(data.Result.ToString());
        }
    }
}
