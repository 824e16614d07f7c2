using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;

namespace EllaRo
{
    /// <summary>
    /// Provides utility functions for formating SentriX Script request strings and parsing SentriX Script response strings.
    /// </summary>
    public class SentriXScriptRpcFormatter
    {
        private readonly JavaScriptSerializer _jss;

        /// <summary>
        /// Create a new SentriX Script RPC Format helper.
        /// </summary>
        public SentriXScriptRpcFormatter()
        {
            _jss = new JavaScriptSerializer();
        }

        /// <summary>
        /// Convert a byte array into a hex string. The hex string will contain upper case letters.
        /// </summary>
        /// <param name="data">The byte array to convert.</param>
        /// <returns>The converted Hex String.</returns>
        public string ConvertByteArrayToHexString(byte[] data)
        {
            // BitConverter gives pairs split by dashes, such as "0A-FF"; removing the dashes gives
            // "0AFF".
            string retVal = BitConverter.ToString(data);
            retVal = retVal.Replace("-", string.Empty);
            return retVal;
        }

        /// <summary>
        /// Converts a hex string to a byte array. It is assumed that every two hex characters form one byte.
        /// If the string length is an odd number, the last character will be dropped.
        /// Can also flip byte order if needed (for example if the hex string is an ECID the order of bytes
        /// would need to be flipped).
        /// </summary>
        /// <param name="data">The hex string to convert.</param>
        /// <param name="reverse">Indicate if the byte order should be flipped.</param>
        /// <returns>The converted byte array.</returns>
        public byte[] ConvertHexStringToByteArray(string data, bool reverse)
        {
            // A null string gives null rather than an empty array.
            if (data == null)
            {
                return null;
            }
            int length = data.Length;
            byte[] retVal = new byte[length / 2];
            // Stepping by two and requiring i+1 < length drops a trailing odd character; "ABC"
            // gives one byte, 0xAB.
            for (int i = 0; i + 1 < length; i += 2)
            {
                // Throws FormatException on any pair that is not hex.
                retVal[i / 2] = Convert.ToByte(data.Substring(i, 2), 16);
            }
            if (reverse)
            {
                Array.Reverse(retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Formats a script name and any arguments into a valid JSON string that can be sent to the SentriX Device.
        /// </summary>
        /// <param name="scriptName">The script name to run on the SentriX device.</param>
        /// <param name="args">The JSON arguments to pass into the script (all entries should be base64 encoded)</param>
        /// <returns>Byte array containing the formatted string.</returns>
        public byte[] FormatScriptCallArgs(string scriptName, object[] args = null)
        {
            Dictionary<string, object> jsonToFormat = new Dictionary<string, object>
            {
                {"script", scriptName}
            };

            // The "args" key is left out entirely when no arguments are given, rather than sent as
            // null.
            if (args != null)
            {
                jsonToFormat.Add("args", args);
            }

            // Encoded as ASCII, so any non-ASCII character in the script name or arguments becomes
            // '?'.
            return Encoding.ASCII.GetBytes(_jss.Serialize(jsonToFormat));
        }

        /// <summary>
        /// Formats a JSON call flags string that can be passed into ExecuteScript RPC call.
        /// </summary>
        /// <param name="allocDeviceContext">Indicates if the script requires it's own "device context". A device context is used to track connections opened/closed by the script. Every script that interacts with a device uses this flag.</param>
        /// <param name="freeDeviceContext">Indicates if the script requires its own device context to be freed at completion. If the script is not finished using the device, then this flag should not be set. Device contexts are automatically freed when Initialize is called.</param>
        /// <param name="productionMode">Indicates if the script should run in production mode (which allows running some commands that would otherwise not be allowed)</param>
        /// <param name="deviceContext">Indicates which device context to use (if allocDeviceContext != 0). If scripts that use multiple connections to the device (for example opening multiple JTAG P adapters) are created then the deviceContext should be used.</param>
        /// <returns>The JSON formatted call flags string.</returns>
        public string FormatScriptCallFlags(bool allocDeviceContext, bool freeDeviceContext, bool productionMode, uint deviceContext = (uint)ushort.MaxValue)
        {
            bool[] flags = new[] {allocDeviceContext, freeDeviceContext, productionMode};

            Dictionary<string, object> jsonToFormat = new Dictionary<string, object>();
            jsonToFormat.Add("context", deviceContext);
            jsonToFormat.Add("flags", flags);

            return _jss.Serialize(jsonToFormat);
        }

        /// <summary>
        /// Provides the default JSON Call Flags string.
        /// This will not alloc a device context, free a device context nor run in production mode, and will use the default device context.
        /// </summary>
        /// <returns>The default JSON Call Flags string for executing operations on a device.</returns>
        public string DefaultScriptCallFlags()
        {
            return FormatScriptCallFlags(false, false, false);
        }

        /// <summary>
        /// Parses a call flags string into a JSON value object.
        /// </summary>
        /// <param name="flagsString">The string containing the JSON encoded flags/device context string.</param>
        /// <returns>The JSON Object contained in the string.</returns>
        public Dictionary<string, object> ParseScriptCallFlagsString(string flagsString)
        {
            // Throws InvalidCastException if the JSON is not an object, for example an array.
            return (Dictionary<string, Object>) _jss.DeserializeObject(flagsString);
        }

        /// <summary>
        /// Parses a script call response into a JSON object. The device context is added to the object as the value to the 'context' key.
        /// </summary>
        /// <param name="response">The response to parse.</param>
        /// <returns>A JSON Object containing the script response.</returns>
        public Dictionary<string, object> FormatScriptResponse(byte[] response)
        {
            // The first four bytes are the device context in machine byte order; the JSON starts
            // at byte 4. A response shorter than four bytes throws.
            uint devContext = BitConverter.ToUInt32(response, 0);
            string jsonString = Encoding.ASCII.GetString(response, 4, response.Length - 4);

            Dictionary<string, object> parsedResponse;
            // Bad JSON, or JSON that is not an object, yields an empty dictionary instead of an
            // exception.
            try
            {
                parsedResponse = (Dictionary<string, object>) _jss.DeserializeObject(jsonString);
            }
            catch (Exception)
            {
                parsedResponse = null;
            }

            if (parsedResponse == null)
            {
                parsedResponse = new Dictionary<string, object>();
            }

            // Add throws if the parsed JSON already has a "context" key.
            parsedResponse.Add("context", devContext);

            return parsedResponse;
        }

        /// <summary>
        /// Parses a script call response into a JSON object. No device context is read or added.
        /// </summary>
        /// <param name="response">The response to parse.</param>
        /// <returns>A JSON Object containing the script response.</returns>
        public Dictionary<string, object> FormatScriptResponseWithoutAddingContext(byte[] response)
        {
            // The whole buffer is JSON here; no context prefix is read.
            string jsonString = Encoding.ASCII.GetString(response, 0, response.Length);
            Dictionary<string, object> parsedResponse;
            try
            {
                parsedResponse = (Dictionary<string, object>)_jss.DeserializeObject(jsonString);
            }
            catch (Exception)
            {
                parsedResponse = null;
            }

            // Bad, non-object or empty JSON all give an empty dictionary.
            if (parsedResponse == null)
            {
                parsedResponse = new Dictionary<string, object>();
            }

            return parsedResponse;
        }
    }
}
