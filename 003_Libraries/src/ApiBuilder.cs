using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using PeopleCommon.Utilities;

namespace People.Api
{
    /// <summary>
    /// Build Api commands 
    /// </summary>
    public class ApiBuilder
    {
        /// <summary>
        /// Element values are written as escaped JSON strings. Array values are written raw, so
        /// they must already be valid JSON text.
        /// </summary>
        private readonly Dictionary<string, string> _elements = new Dictionary<string, string>();
        private readonly Dictionary<string, object> _arrays = new Dictionary<string, object>();


        /// <summary>
        /// Create ApiBuilder
        /// </summary>
        public ApiBuilder()
        {
        }

        /// <summary>
        /// Create ApiBuilder
        /// </summary>
        /// <param name="apiKey">Predefined Api key</param>
        public ApiBuilder(string apiKey)
        {
          // Add replaces any existing key that matches "APIKey" ignoring case.
          Add("APIKey", apiKey);
        }
      
        /// <summary>
        /// Add api key to builder
        /// </summary>
        /// <param name="key">Api Key</param>
        /// <returns></returns>
        public ApiBuilder WithApiKey(string key)
        {
          Add("APIKey", key);
          return this;
        }

        /// <summary>
        /// Add dictionary of arguments values
        /// </summary>
        /// <param name="elem">Dictionary(key-value)of commands</param>
        /// <returns></returns>
        public ApiBuilder WithElements(Dictionary<string, string> elem)
        {
          // Goes through Add, so later duplicates overwrite earlier values.
          foreach (KeyValuePair<string, string> keyValuePair in elem)
            Add(keyValuePair.Key, keyValuePair.Value);
          return this;
        }

        /// <summary>
        /// Add command to builder
        /// </summary>
        /// <param name="key">Command name</param>
        /// <param name="value">Command value</param>
        /// <returns></returns>
        public ApiBuilder With(string key, string value)
        {
          Add(key, value);
          return this;
        }

        /// <summary>
        /// Add command to builder
        /// </summary>
        /// <param name="key">Command name</param>
        /// <param name="value">Command value(Object)</param>
        /// <returns></returns>
        public ApiBuilder WithArray(string key, object value)
        {
          // Uses Dictionary.Add, so a repeated key throws ArgumentException. Keys are matched
          // exactly, with no trimming or case folding.
          this._arrays.Add(key, value);
          return this;
        }

        /// <summary>
        /// Add Command
        /// </summary>
        /// <param name="elementIdentifier">Command name</param>
        /// <param name="elementValue">Command value</param>
        public void Add(string elementIdentifier, string elementValue)
        {
          // Keys are matched after trimming and ignoring case. A match keeps the stored key's
          // spelling and only replaces the value. For example, Add(" apikey ", "x") after "APIKey"
          // changes the value stored under "APIKey".
          if (_elements.Keys.Any(e => string.Equals(e.Trim(), elementIdentifier.Trim(), StringComparison.CurrentCultureIgnoreCase)))
            _elements[_elements.Keys.First(e => string.Equals(e.Trim(), elementIdentifier.Trim(), StringComparison.CurrentCultureIgnoreCase))] = elementValue;
          else
            _elements.Add(elementIdentifier, elementValue);
        }


        /// <summary>
        /// Get ApiCommand text
        /// </summary>
        public string ApiCommandText
        {
          get
          {
            StringBuilder stringBuilder = new StringBuilder();

            // All elements are written before all arrays, whatever order they were added in. Each
            // pair is followed by a comma.
            foreach (KeyValuePair<string, string> elements in _elements)
              stringBuilder.AppendFormat("{0}:{1},", JsonConvert.ToString(elements.Key), JsonConvert.ToString(elements.Value));

            foreach (KeyValuePair<string, object> arrays in _arrays)
              stringBuilder.AppendFormat("{0}:{1},", JsonConvert.ToString(arrays.Key), arrays.Value);

            if (stringBuilder.Length == 0)
              return "{}";

            // Drops the trailing comma. For example, APIKey=k plus an array Ids=[1,2] gives
            // {"APIKey":"k","Ids":[1,2]}.
            return "{" + stringBuilder.ToString().Substring(0, stringBuilder.Length - 1) + "}";
          }
        }
    }
}
