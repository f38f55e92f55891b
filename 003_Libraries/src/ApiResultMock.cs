using Newtonsoft.Json;

namespace People.Api
{
    /// <summary>
    /// Mock object for serverless api tests
    /// </summary>
    public class ApiResultMock
    {
        public bool isError;
        public int Status;
        public string Message;
        /// <summary>
        /// Holds the payload as a serialized JSON string rather than as an object.
        /// </summary>
        public string Result;
        public ApiResultMock(bool error, int st, string m, string serializedData)
        {
            isError = error;
            Status = st;
            Message = m;
            Result = serializedData;
        }

        /// <summary>
        /// Mock object from enitity data
        /// </summary>
        /// <param name="data">Entity object</param>
        /// <returns></returns>
        public static ApiResultMock FromData(object data)
        {
            // Always builds a success result (isError false, Status 0, Message "OK"). Null data
            // serializes to the text "null".
            return new ApiResultMock(false, 0, "OK", JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// Mock up for API result for a given type 
        /// </summary>
        /// <typeparam name="T">Entity object type</typeparam>
        /// <param name="data">Entity object</param>
        /// <returns></returns>
        public static ApiResult<T> ApiResultFrom<T>(T data) where T : new()
        {
            return new ApiResult<T>(FromData(data));
        }
    }
}
