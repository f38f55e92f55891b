/*
 * Sends JSON commands by POST to an HTTPS endpoint built from the context's environment address
 * and an API area, and turns each reply into a dynamic JSON object. CallAsync and RunRequest run
 * the same loop, one asynchronously and one blocking: CreateWebRequest writes the body, the reply
 * is parsed, and a reply marked as throttled or already in progress is sent again after a doubling
 * wait. The Load and Run helpers only build the command text and choose the area.
 */
namespace People.Api
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System;
	using System.IO;
	using System.Net;
    using System.Threading.Tasks;

    public static class PeopleApi
	{
		private const int Timeout = 300000; // 5 minutes
		/// <summary>
		/// Retries are counted from 1, so the waits are 2, 4 and so on up to 256 seconds. The
		/// eighth throttled reply still gets its 256-second wait before it is returned.
		/// </summary>
		private const int MaxRetries = 8; // Exponential back off

		static PeopleApi()
		{
			// This setting applies to the whole process through ServicePointManager and takes
			// effect before this class sends its first request.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		}

		private static bool MaxApiCallsReached(dynamic callResult)
		{
			// Throttling needs the error flag, status 5 and the phrase in the lowercased message.
			// RequestInProgress below checks only the status and the phrase, not the flag.
			return callResult.isError.Value == true && callResult.Status.Value == 5 && callResult.Message.ToString().ToLower().Contains("api calls will be limited to");
		}

		private static bool RequestInProgress(dynamic callResult)
		{
			return callResult.Status.Value == 5 && callResult.Message.ToString().ToLower().Contains("already in progress");
		}

		private static TimeSpan RetryWait(int retry)
		{
			// For example, retry 3 gives 2^3 = 8 seconds.
			var secondsFactor = Math.Pow(2, retry);

			return TimeSpan.FromSeconds(secondsFactor);
		}

		private static async Task ExponentialBackOff(int retry)
		{
			await Task.Delay((int) RetryWait(retry).TotalMilliseconds).ConfigureAwait(continueOnCapturedContext: false);
		}

		public static async Task<dynamic> CallAsync(PeopleCommon.PeopleContext context, string apiCall, string apiArea = "Employee")
		{
			var retries = 0;
			dynamic result;

			do
			{
				var webResponse = await CreateWebRequest(context, apiCall, apiArea).GetResponseAsync().ConfigureAwait(continueOnCapturedContext: false);

				using (var stream = new StreamReader(webResponse.GetResponseStream()))
				{
					var responseText = await stream.ReadToEndAsync().ConfigureAwait(continueOnCapturedContext: false);
					result = JsonConvert.DeserializeObject(responseText);
				}

				// Any other reply, including other errors, ends the loop and is returned
				// unchanged.
				if (PeopleApi.MaxApiCallsReached(result) || PeopleApi.RequestInProgress(result))
				{
					await ExponentialBackOff(++retries);
				}
				else
				{
					break;
				}
			} while (retries < MaxRetries);

			return result;
		}

		public static async Task<dynamic> RunQueryAsync(PeopleCommon.PeopleContext context, string query)
		{
			var builder = new ApiBuilder(context.ApiKey).With("Action", "GetQueryResultByQueryName").With("QueryName", query);

			return await CallAsync(context, builder.ApiCommandText, "Query");
		}

		public static async Task<dynamic> LoadEmployeesAsync(PeopleCommon.PeopleContext context, bool includeLeavers = true)
		{
			var builder = new ApiBuilder(context.ApiKey).With("Action", "GetAllEmployeeDetail").With("IncludeLeavers", includeLeavers.ToString());

			return await CallAsync(context, builder.ApiCommandText);
		}

		public static async Task<dynamic> LoadEmployeeDetailsAsync(PeopleCommon.PeopleContext context, string empId)
		{
			var builder = new ApiBuilder(context.ApiKey).With("Action", "GetEmployeeDetailById").With("EmployeeId", empId);

			return await CallAsync(context, builder.ApiCommandText);
		}

		public static dynamic LoadQuery(PeopleCommon.PeopleContext context, string query)
		{
			// Unlike the builder-based calls, this method serializes the command JSON itself. A
			// null key or query name is sent as an empty string.
			var apiCall = JsonConvert.SerializeObject(new { APIKey = context.ApiKey ?? string.Empty, Action = "GetQueryResultByQueryName", QueryName = query ?? string.Empty });

			return RunRequest(context, apiCall, "Query");
		}

        public static dynamic RunRequest(PeopleCommon.PeopleContext context, string apiCall, string apiArea = "Employee")
        {
            var retries = 0;
            dynamic result;

            do
            {
                var webResponse = CreateWebRequest(context, apiCall, apiArea).GetResponse();

                using (var stream = new StreamReader(webResponse.GetResponseStream()))
                {
                    result = JsonConvert.DeserializeObject(stream.ReadToEnd());
                }

                if (PeopleApi.MaxApiCallsReached(result) || PeopleApi.RequestInProgress(result))
                {
                    // This blocks the calling thread for the whole wait.
                    PeopleApi.ExponentialBackOff(++retries).GetAwaiter().GetResult();
                }
                else
                {
                    break;
                }
            } while (retries < MaxRetries);

            return result;
        }

        private static HttpWebRequest CreateWebRequest(PeopleCommon.PeopleContext context, string apiCall, string apiArea = "Employee")
		{
			var request = (HttpWebRequest) WebRequest.Create($"https://{context.EnvironmentAddress}/{apiArea}");
			request.ContentType = "text/json";
			request.Method = "POST";
            // Both are 5 minutes. One limits getting the request stream and the response, the
            // other limits reading and writing those streams.
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;

            // Disposing the writer closes the request stream, which must happen before the caller
            // asks for the response.
            using (var stream = new StreamWriter(request.GetRequestStream()))
			{
				stream.Write(apiCall);
			}

			return request;
		}
	}
}
